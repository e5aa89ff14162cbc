/*
 * Exposes an account's Guid and name as typed properties over the shared key-value session. Each
 * property reads and writes one fixed key through the base Get and Set, so other session wrappers
 * over the same store see the same values.
 */
using System;
using System.Web;

namespace WCWebService.Sessions
{
    class AccountSession : Session, ISession
    {
        public AccountSession() : base() { }

        public AccountSession(string apiKey) : base(apiKey) { }

        public AccountSession(ISession obj) : base(obj) { }

        public Guid AccountGuid
        {
            get
            {
                // The getter and setter must use the same key string, or a stored value can no
                // longer be read back.
                return Get<Guid>("WS_Account_Guid");
            }
            set
            {
                Set<Guid>("WS_Account_Guid", value);
            }
        }

        public string AccountName
        {
            get
            {
                return Get<string>("WS_Account_Name");
            }
            set
            {
                Set<string>("WS_Account_Name", value);
            }
        }

    }
}
