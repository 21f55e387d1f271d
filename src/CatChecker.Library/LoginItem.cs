using System;

namespace CatChecker.Library
{
    /// <summary>
    /// Anmeldedaten, mit denen ein Test auf den zu prüfenden Rechner zugreift
    /// </summary>
    [Serializable]
    public class LoginItem
    {
        private string _user;
        private string _domain;
        private string _pass;

        public LoginItem() { }

        public LoginItem(string user, string domain, string pass)
        {
            _user = user;
            _domain = domain;
            _pass = pass;
        }

        public string user
        {
            get { return _user; }
            set { _user = value; }
        }
        public string domain
        {
            get { return _domain; }
            set { _domain = value; }
        }
        public string pass
        {
            get { return _pass; }
            set { _pass = value; }
        }
    }
}
