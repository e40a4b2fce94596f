/*
 * Server reply mapped from snake_case JSON keys; the licence end date is parsed lazily and cached.
 */
using Newtonsoft.Json;
using System;

namespace Slider.Common.Models
{
	public class UserInfoResponse
	{
		[JsonProperty("data")]
		public bool? Status;
		[JsonProperty("email_user")]
		public string Email;
		[JsonProperty("name_license")]
		public string License;
		[JsonProperty("error")]
		public string Error;
		[JsonProperty("valid_until")]
		public string ValidUntil;
		
		private DateTime? _licenseEndDate;
		
		public DateTime LicenseEndDate
		{
			get
			{
				// Computed on first read and then cached; in the error state it is
				// DateTime.MinValue without parsing, and a malformed ValidUntil throws from
				// DateTime.Parse.
				return _licenseEndDate ?? (_licenseEndDate = HasError() ? DateTime.MinValue : DateTime.Parse(ValidUntil)).Value;
			}
		}

		public bool HasError() => !string.IsNullOrWhiteSpace(Error) || !Status.HasValue || !Status.Value;
	}
}
