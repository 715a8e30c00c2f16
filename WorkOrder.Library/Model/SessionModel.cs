/*
 * Login session as serialized: tokens, expiry, user info and per-field form options, with helpers
 * that read those options for the current user's role. DBReference attaches an id and a database
 * service and must be called before UpdateSession, which otherwise does nothing. UpdateSession
 * saves a new session through the service and copies it into this object. If either side is null,
 * it marks the session destroyed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using WorkOrder.Services;

namespace WorkOrder.Model
{
    [DataContract]
    public class SessionModel
    {
        [DataMember(Name = "full_name")]
        public string? FullName { get; set; }
        [DataMember(Name = "scope")]
        public string? Scope { get; set; }
        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; } = default!;
        [DataMember(Name = "refresh_token")]
        public string RefreshToken { get; set; } = default!;
        [DataMember(Name = "expires_in")]
        public int ExpiredIn { get; set; }
        [DataMember(Name = "token_type")]
        public string? TokenType { get; set; }
        [DataMember(Name = "user_info")]
        public UserInfo? UserInfo { get; set; }
        [DataMember(Name = "form_opts")]
        public Dictionary<FormOption, FormOptionModel>? FormOptions {get;set;}
        /// <summary>
        /// Non-requesters read WOSpvWor, or RESpvWor when isRecurring is true. Requesters read
        /// WORequester whatever isRecurring says. UserInfo must be set and FormOptions must hold
        /// the key, because the dictionary indexer throws on a missing key.
        /// </summary>
        public bool OptsValue(FormOption opts, bool isRecurring = false)
        {
            if (UserInfo.UserType != WORole.WORoleRequester)
            {
                if (!isRecurring)
                    return FormOptions[opts].WOSpvWor;
                else
                    return FormOptions[opts].RESpvWor;
            }
            else
            {
                return FormOptions[opts].WORequester;
            }
        }
        /// <summary>
        /// Every role except requester sees every field. Requesters see a field only when its
        /// ShowRequester flag is set.
        /// </summary>
        public bool OptsFieldShown(FormOption opts)
        {
            if (UserInfo.UserType != WORole.WORoleRequester)
                return true;
            else
                return FormOptions[opts].ShowRequester;
        }
        /// <summary>
        /// Uses the non-recurring flags, so it is true when either the desired start date or the
        /// desired completion date is enabled. It is separate from the serialized ShowCompletion
        /// value.
        /// </summary>
        public bool IsShowCompletion()
        {
            var sdEnable = OptsValue(FormOption.OptsDesiredStartDate);
            var cdEnable = OptsValue(FormOption.OptsDesiredCompletionDate);
            return sdEnable || cdEnable;
        }

        /// <summary>
        /// A field is required when it is both shown and enabled. For non-requesters OptsFieldShown
        /// is always true, so this equals OptsValue with isRecurring false.
        /// </summary>
        public bool OptsRequired(FormOption opts) => OptsFieldShown(opts) && OptsValue(opts);

        [DataMember(Name = "show_completion")]
        public bool ShowCompletion { get; set; }
        [DataMember(Name = "id")]
        public int ID { get; set; }

        /// <summary>
        /// Private and not a DataMember, so it is never serialized. In this class only DBReference
        /// sets it.
        /// </summary>
        IDBServices? DB { get; set; }
        public void DBReference(int id, IDBServices dBServices)
        {
            ID = id;
            DB = dBServices;
        }



        public bool Destroyed { get; private set; }
        public async Task UpdateSession(SessionModel? newSession)
        {
            if (DB != null)
            {
                // Token fields are copied from the session that SetSession returns, while
                // UserInfo, FormOptions and ShowCompletion come from newSession. If either is
                // null, Destroyed is set and the old values stay. On success Destroyed is reset to
                // false.
                var session = await DB.SetSession(newSession);
                if (session == null || newSession == null)
                {
                    Destroyed = true;
                    return;
                }

                AccessToken = session.AccessToken;
                RefreshToken = session.RefreshToken;
                FullName = session.FullName;
                ExpiredIn = session.ExpiredIn;
                TokenType = session.TokenType;
                Scope = session.Scope;
                UserInfo = newSession.UserInfo;
                FormOptions = newSession.FormOptions;
                ShowCompletion = newSession.ShowCompletion;
                Destroyed = false;
            }

        }
    }
}
