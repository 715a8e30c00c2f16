// Android side of the XamForms.Controls calendar stand-in (not served): the calendar has no Android renderer to register here.
namespace XamForms.Controls.Droid
{
    public static class Calendar
    {
        public static void Init() { }
    }
}
