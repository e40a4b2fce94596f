/*
 * Licence data: MinimalUserData holds the user, licence name and expiry, and UserData adds
 * credentials, keys and a corporate design concept.
 */
using Newtonsoft.Json;
using System;

namespace Slider.Common.Models
{
	public class MinimalUserData
	{
		public string user;
		public string license;
		public DateTime valid_until;

		/// <summary>
		/// Subtracts local DateTime.Now, so the span is negative once valid_until has passed.
		/// </summary>
		public TimeSpan GetLicenseTimeLeft() => valid_until - DateTime.Now;
	}

	public class UserData : MinimalUserData
	{
		public string valid_until_string;
		public string password;
		public int slides_remaining;
		public string bgemoveapikey;
		public string flaticonapikey;
		public DesignConcept CorporateConcept;
		public string mac;
		public string os;
		public string vPP;
		public string isAdmin;
	}
}
