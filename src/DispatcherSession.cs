namespace RalsaTec {
	public partial class Dispatcher {

		/// <summary>
		/// Command: Skapa (ny) användare; asks for the same details as "ny" at the login prompt.
		/// </summary>
		public static void cmdCreateUser(SessionData sessiondata) {
			if (createUser(sessiondata.userio))
				Db.ClearUsernameCache(sessiondata);
		}

		/// <summary>
		/// Asks for login name, real name and the password twice and creates the account. Shared by
		/// "ny" at the login prompt and cmdCreateUser; true when the account was created.
		/// </summary>
		public static bool createUser(IUserIO userio) {
			userio.NewLine();
			userio.WriteLine("Ange användaruppgifter för den användare som ska läggas upp.");
			userio.NewLine();

			string loginnamn = userio.GetLine("pl", "Inloggningsnamn: ", Constants.MAX_LOGINNAMELEN);
			if (loginnamn == "")
				return false;

			if (loginnamn.IndexOf('@') >= 0) {
				userio.WriteLine("Du kan inte använda tecknet @ i namn.");
				return false;
			}

			string realname = userio.GetLine("pl", "Riktigt namn (förnamn + efternamn): ", Constants.MAX_USERNAMELEN);
			if (realname == "")
				return false;

			string password = userio.GetLine("pl*", "Lösenord: ", Constants.MAX_PASSWORDLEN);
			string password2 = userio.GetLine("pl*", "Lösenordet igen: ", Constants.MAX_PASSWORDLEN);

			if (password != password2) {
				userio.WriteLine("Lösenorden stämmer inte överens.");
				return false;
			}
			userio.NewLine();

			if (!Db.CreateUser(realname, loginnamn, password)) {
				userio.WriteLine("Kunde inte skapa användaren.");
				return false;
			}
			userio.WriteLine("Användaren '{0}' skapad, det är bara att logga in!", realname);
			return true;
		}

		/// <summary>
		/// Command: Rensa cachen; also run by Client after a reconnect. Empties this session's
		/// caches so names, rights, conferences and unread lists are fetched anew.
		/// </summary>
		public static void cmdClearCache(SessionData sessiondata) {
			Db.ClearConfnameCache(sessiondata);
			Db.ClearUsernameCache(sessiondata);
			Db.ClearConferenceCache(sessiondata, sessiondata.currentconf);
			Db.InvalidateUnreadlistCache(sessiondata);
			lock (sessiondata.permissioncache) {
				sessiondata.permissioncache.Clear();
				sessiondata.permissionversion = -1;
			}
			sessiondata.docCache.Clear();
			sessiondata.conftree = null;
			sessiondata.unreadlist = null;
			sessiondata.userio.WriteLine("Cachen är rensad.");
		}

		/// <summary>
		/// Command: Börja (om); logs out and Client.Session starts over at the login prompt.
		/// </summary>
		public static void cmdRestart(SessionData sessiondata) {
			// The parser leaves "om" as the parameter.
			if (!"om".StartsWith(sessiondata.parameters.Trim().ToLower())) {
				sessiondata.userio.WriteLine("börja om tar ingen parameter.");
				return;
			}

			sessiondata.restart = true;
			sessiondata.logout = true;
		}
	}
}
