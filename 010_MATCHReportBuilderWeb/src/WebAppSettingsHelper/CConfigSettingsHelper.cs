using System;
using System.Web;
using System.Xml;

namespace WebAppSettingsHelper
{
	public enum ConnStringType
	{
		IntConnString,
		CashConnString
	}

	/// <summary>
	/// Connection details of one member's database; the password is encrypted.
	/// </summary>
	public class DbDetails
	{
		public string ServerName = string.Empty;
		public string DatabaseName = string.Empty;
		public string UserId = string.Empty;
		public string Password = string.Empty;
	}

	/// <summary>
	/// The host application's database settings: one XML file (the WebDBConfigPath setting, a
	/// virtual or physical path) with a Member element for each member code (MBC), holding the
	/// member's folder and a Connection element for each connection name (CStr) and type:
	/// &lt;Member Code="M1" Path="Members/M1"&gt;&lt;Connection Name="C1" Type="IntConnString"
	/// ServerName="" DatabaseName="" UserId="" Password="encrypted" /&gt;&lt;/Member&gt;
	/// </summary>
	public class CConfigSettingsHelper
	{
		private readonly XmlDocument config = new XmlDocument();

		public CConfigSettingsHelper(string filePath)
		{
			if (filePath.StartsWith("~") && HttpContext.Current != null)
				filePath = HttpContext.Current.Server.MapPath(filePath);
			config.Load(filePath);
		}

		public void GetConnectionStringDetails(string entityNo, string cStr, ConnStringType type, ref DbDetails details, ref string password)
		{
			XmlElement connection = (XmlElement)Member(entityNo).SelectSingleNode(string.Format("Connection[@Name='{0}' and @Type='{1}']", cStr, type));
			if (connection == null)
				throw new Exception(string.Format("No {0} connection '{1}' for member '{2}'.", type, cStr, entityNo));
			details.ServerName = connection.GetAttribute("ServerName");
			details.DatabaseName = connection.GetAttribute("DatabaseName");
			details.UserId = connection.GetAttribute("UserId");
			details.Password = connection.GetAttribute("Password");
			password = details.Password;
		}

		/// <summary>The member's folder, relative to the site's root.</summary>
		public string GetMemberPath(string mbc)
		{
			return Member(mbc).GetAttribute("Path");
		}

		private XmlElement Member(string mbc)
		{
			XmlElement member = (XmlElement)config.DocumentElement.SelectSingleNode(string.Format("Member[@Code='{0}']", mbc));
			if (member == null)
				throw new Exception(string.Format("Member '{0}' is not in the database settings.", mbc));
			return member;
		}
	}
}
