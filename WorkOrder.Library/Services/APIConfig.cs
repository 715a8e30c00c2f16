/*
 * Static read-only properties supply the request keys and values for the work-order API. They
 * cover token authentication, sorting and paging, work-order status fields and the accepted upload
 * file extensions. Each property is an expression body, so it is evaluated on every read and
 * nothing is cached.
 */
using Xamarin.Forms;

namespace WorkOrder.Services
{
    public static class APIConfig
    {

        public static string GRANT_TYPE => "grant_type";
        public static string GRANT_PASSWORD => "password";
        public static string GRANT_REFRESH => "refresh_token";
        public static string AUTHORIZATION => "Authorization";
        public static string REFRESH_TOKEN => "refresh_token";
        public static string CLIENT_ID => "client_id";
        public static string CLIENT_SECRET => "client_secret";
        /// <summary>
        /// Device.RuntimePlatform is checked on each read, so the value follows the running
        /// platform; any platform other than iOS or Android gets an empty string.
        /// </summary>
        public static string CLIENT_ID_VAL => Device.RuntimePlatform == "iOS" ? "YOUR_IOS_CLIENT_ID" : Device.RuntimePlatform == "Android" ? "YOUR_ANDROID_CLIENT_ID" : "";
        public static string CLIENT_SECRET_VAL => Device.RuntimePlatform == "iOS" ? "YOUR_IOS_CLIENT_SECRET" : Device.RuntimePlatform == "Android" ? "YOUR_ANDROID_CLIENT_SECRET" : "";
        public static string USERNAME => "username";
        public static string PASSWORD => "password";

        public static string ORDER_FIELD => "order_field";
        public static string ORDER_TYPE => "order_type";
        public static string DESCENDING => "desc";
        public static string ASCENDING => "asc";
        public static string PAGE => "page";
        public static string LIMIT => "limit";
        /// <summary>
        /// Page size of 25 items.
        /// </summary>
        public static int LIMIT_VALUE => 25;
            
        public static string WO_ID => "work_order_id";
        public static string WO_STATUS => "workorder_status";        
        public static string WO_STATUS_ID => "status_id";
        /// <summary>
        /// Each extension appears in upper and lower case, so a case-sensitive match accepts "PDF"
        /// and "pdf" but not "Pdf".
        /// </summary>
        public static string[] FileExt => new[] { "PDF", "PNG", "JPG", "pdf", "png", "jpg" };
    }
}
