using System;

namespace QualeBex.Core
{
	/// <summary>
	/// The possible version values for JTL Wawi's database 
	/// </summary>
	public enum JTLVERSION
	{
		/// <summary>
		/// Declared order fixes the underlying values, v13xx as 0 up to v16xx as 3.
		/// </summary>
		v13xx,
		v14xx,
		v15xx,
		v16xx
	}

	/// <summary>
	/// The connection to the SQL database
	/// </summary>
	public class SQLConnectionModel
	{
		/// <summary>
		/// ID in database
		/// </summary>
		public int kSQLConnection { get; set; }

		/// <summary>
		/// The name of the connection
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The host name
		/// </summary>
		public string Server { get; set; }

		/// <summary>
		/// The desired database
		/// </summary>
		public string Database { get; set; }

		/// <summary>
		/// The username
		/// </summary>
		public string User { get; set; }

		/// <summary>
		/// The password
		/// </summary>
		public string Pass { get; set; }

		public SQLCONTYPES Type { get; set; }

		/// <summary>
		/// The JTL version the DB belongs to
		/// </summary>
		public object Version { get; set; }

		/// <summary>
		/// The JTL version the DB belongs to, as text
		/// </summary>
		public string cVersion { get; set; }

		/// <summary>
		/// The retry timeout of the connection in seconds
		/// </summary>
		public int MaxTimeout { get; set; }

		public SQLConnectionModel()
		{
			Type = SQLCONTYPES.JTL;
			// Version is typed object and holds the enum here. cVersion repeats it as text and
			// does not follow later changes to Version.
			Version = JTLVERSION.v14xx;
			cVersion = JTLVERSION.v14xx.ToString();
			// Defaults to 60 seconds of retry timeout.
			MaxTimeout = 60;
		}

		/// <summary>
		/// Checks if all required fields for a SQL connection are set
		/// </summary>
		public bool IsValid()
		{
			// All five fields must be non-null and non-empty, so an empty password fails. Type,
			// Version and MaxTimeout are not checked.
			if (String.IsNullOrEmpty(Name)) return false;
			if (String.IsNullOrEmpty(Server)) return false;
			if (String.IsNullOrEmpty(Database)) return false;
			if (String.IsNullOrEmpty(User)) return false;
			if (String.IsNullOrEmpty(Pass)) return false;

			return true;
		}
	}
}
