/*
 * Activates a licence key: it posts the machine's MAC address, with the key in a header, to an
 * activation endpoint and reads the reply. It stores the user data as charts credentials. The
 * licence end date is recorded only when it has not passed.
 */
using System;
using Newtonsoft.Json;
using Slider.Common.Models;
using System.Net;
using Slider.Common.Extensions;
using Slider.Common.Utils;
using Slider.Common.UtilEnum;

namespace Slider.Common.Services.Login
{

	public class KeyLoginService : Singletone<KeyLoginService>
	{
		public OperationResult<MinimalUserData> TryLogin(string key)
		{
			// The setting ACTIVATION_URL points activation at another licence server.
			string url = Environment.GetEnvironmentVariable("ACTIVATION_URL") ?? "https://activation.example";
			var headers = new WebHeaderCollection()
			{
				{ "KEYS-AI", key }
			};

			var requestBody = JsonConvert.SerializeObject(new { mac = SystemService.GetMac() });

			// Network and JSON errors are not caught here and reach the caller.
			var response = JsonConvert.DeserializeObject<UserInfoResponse>(
				WebService.Instance.Post(url + "/api/activation_key", headers, requestBody));

			if (response.HasError())
			{
				return OperationResult.Fail<MinimalUserData>(WebUtils.GetReadableErrorMessage(response.Error));
			}
			var result = new MinimalUserData
			{
				user = response.Email,
				license = response.License,
				valid_until = response.LicenseEndDate,
			};

			// User data is saved before the expiry check, so an expired key still overwrites
			// stored charts credentials; only the end-date file is skipped.
			SettingsService.Instance.SaveUserInfo(JsonConvert.SerializeObject(result), false, UserInfoType.Charts);
			
			// Compares against local now; an end date one day back gives about -1 and fails.
			if ((response.LicenseEndDate - DateTime.Now).TotalDays < 0)
			{
				return OperationResult.Fail<MinimalUserData>("Срок действия ключа истёк");
			}

			SettingsService.Instance.SaveKeyLicenseEndDate(response.LicenseEndDate);

			return OperationResult.Success(result);
		}
	}
}
