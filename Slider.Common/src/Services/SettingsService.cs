/*
 * Persists user info, its update time and a key licence end date as files in the Slider directory.
 * User info is stored base64-encoded, as general info or as charts credentials. The end date is
 * shift-ciphered by Encoder with a key taken from the account's domain and user name lengths,
 * behind a marker prefix. Loading the end date also reads two older formats. Loading charts
 * credentials first builds them from general info when only an end date exists.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Slider.Common.Extensions;
using Slider.Common.Models;
using Slider.Common.Utils;

namespace Slider.Common.Services
{
	public enum UserInfoType
	{
		General,
		Charts
	}
	public class SettingsService : Singletone<SettingsService>
	{
		private static readonly string _userInfoFile;
		private static readonly string _userInfoUpdateDateFile;
		private static readonly string _keyLicenseEndDateFile;
		private static readonly string _chartsCredentialsFilePath;
		/// <summary>
		/// Marker prefix that sets the current end-date format apart from older files without it.
		/// </summary>
		private const string KeyLicenseDateMagic = "%sd";

		/// <summary>
		/// Cipher key used only when neither the domain nor the user name can be read.
		/// </summary>
		const int DefaultKey = 5;

		static SettingsService()
		{
			var sliderDir = AppSettings.Settings.Instance.GetSliderDirectory();
			_userInfoFile = Path.Combine(sliderDir, "USLD.tmp");
			_userInfoUpdateDateFile = Path.Combine(sliderDir, "USLDUPDATE.tmp");
			_keyLicenseEndDateFile = Path.Combine(sliderDir, "check_updates.sliderai");
			_chartsCredentialsFilePath = Path.Combine(sliderDir, "charts_cred.sliderai");
			// The static constructor runs before first use, so the directory exists before any
			// write.
			FileUtils.CreateDirectory(sliderDir);
		}

		public bool HasSavedUserInfo(UserInfoType type = UserInfoType.General)
		{
			var path = type == UserInfoType.General ? _userInfoFile : _chartsCredentialsFilePath;
			return File.Exists(path);
		}

		public void SaveUserInfo(string data, bool saveUpdateDate = true, UserInfoType type = UserInfoType.General)
		{
			var path = type == UserInfoType.General ? _userInfoFile : _chartsCredentialsFilePath;

			try
			{
				File.WriteAllText(path, data.ToBase64());

				if (saveUpdateDate)
				{
					SaveUserInfoUpdateDate(DateTime.UtcNow);
				}
			}
			catch (Exception e)
			{
				SliderEventLog.Logger.LogError(e);
			}
		}

		public string LoadUserInfo(UserInfoType type = UserInfoType.General)
		{
			var path = (type == UserInfoType.General) ? _userInfoFile : _chartsCredentialsFilePath;
			// A charts load can first create the charts file from general info.
			if (type == UserInfoType.Charts) MigrateChartsCredentialsIfNeeded();
			var data = ReadFileContent(path);
			return data == null ? null : data.FromBase64();
		}

		public void RemoveUserInfo(UserInfoType type = UserInfoType.General)
		{
			var path = type == UserInfoType.General ? _userInfoFile : _chartsCredentialsFilePath;

			try
			{
				if (File.Exists(path))
				{
					File.Delete(path);
				}
			}
			catch (Exception e)
			{
				SliderEventLog.Logger.LogError(e);
			}
		}

		public void SaveUserInfoUpdateDate(DateTime date)
		{
			// Fixed invariant format that LoadUserInfoUpdateDate reads with ParseExact; both must
			// change together.
			File.WriteAllText(_userInfoUpdateDateFile, date.ToString("dd.MM.yyyy H:mm:ss", CultureInfo.InvariantCulture).ToBase64());
		}

		public DateTime LoadUserInfoUpdateDate()
		{
			var default_ = DateTime.MinValue;
			try
			{
				var data = ReadFileContent(_userInfoUpdateDateFile);
				if (data == null) return default_;
				return DateTime.ParseExact(data.FromBase64(), "dd.MM.yyyy H:mm:ss", CultureInfo.InvariantCulture);
			}
			catch (Exception e)
			{
				SliderEventLog.Logger.LogError(e);
			}

			// A missing or unreadable file yields DateTime.MinValue.
			return default_;
		}

		public void SaveKeyLicenseEndDate(DateTime date)
		{
			// The key depends on the current account: domain "CORP" (4) and user "admin" (5) give
			// 9, so another account decodes the file differently.
			var encodeKey = GetKeyLicenseEncodeKey();
			var encryptedData = Encoder.Instance.EncryptBase64(encodeKey, date.ToString(CultureInfo.InvariantCulture));
			File.WriteAllText(_keyLicenseEndDateFile, KeyLicenseDateMagic + encryptedData);
		}

		public DateTime LoadKeyLicenseEndDate()
		{
			var encodeKey = GetKeyLicenseEncodeKey();
			var raw = ReadFileContent(_keyLicenseEndDateFile);
			bool isNowVer = raw?.StartsWith(KeyLicenseDateMagic) ?? false;
			DateTime date;

			if (string.IsNullOrWhiteSpace(raw))
			{
				return DateTime.MinValue;
			}

			// Old unmarked format: first try shifting with DefaultAlphabet then base64-decoding; a
			// MinValue or failed result falls through to the version-2 decode.
			if (!isNowVer && TryParseOldKeyLicenseEndDate(raw, encodeKey, out date) && date > DateTime.MinValue)
			{
				return date;
			}

			try
			{
				if (isNowVer)
				{
					var encData = raw.Substring(KeyLicenseDateMagic.Length);
					var decData = Encoder.Instance.DecryptBase64(encodeKey, encData, 3);
					// Round-trips with SaveKeyLicenseEndDate through the invariant culture.
					return DateTime.Parse(decData, CultureInfo.InvariantCulture);
				}
				else
				{
					var url = Encoder.Instance.DecryptBase64(encodeKey, raw, 2);
					// This older path parses with the current culture.
					return DateTime.Parse(url);
				}
			}
			catch (Exception e)
			{
				SliderEventLog.Logger.LogError(e, $"raw: {raw}, extras: {encodeKey}");
			}

			// Any decode or parse error is logged and ends here as MinValue.
			return DateTime.MinValue;
		}

		private string ReadFileContent(string path, string defaultValue = null)
		{
			if (!File.Exists(path)) return defaultValue;
			return File.ReadAllText(path);
		}

		/// <summary>
		/// Sums the domain and user name lengths; if one read fails the other counts alone, and if
		/// both fail DefaultKey is used. Encoder later reduces the sum modulo its alphabet length.
		/// </summary>
		private int GetKeyLicenseEncodeKey()
		{
			var num = 0;
			var success = false;
			try
			{
				num = Environment.UserDomainName.Length;
				success = true;
			}
			catch (Exception ex1)
			{
				SliderEventLog.Logger.LogError(ex1);
			}

			try
			{
				num += Environment.UserName.Length;
				success = true;
			}
			catch (Exception ex2)
			{
				SliderEventLog.Logger.LogError(ex2);
			}

			if (!success)
				return DefaultKey;
			return num;
		}

		private bool TryParseOldKeyLicenseEndDate(string raw, int encodeKey, out DateTime date)
		{
			string decoded;
			try
			{
				decoded = Encoder.Instance.DecryptTokenAI(encodeKey, raw)?.FromBase64();
			}
			catch (Exception e)
			{
				SliderEventLog.Logger.LogError(e, $"raw: {raw}, extras: {encodeKey}");
				decoded = "";
			}

			// The pattern matches at the earliest position, so only a leading run of digits, dots,
			// slashes, whitespace and colons is parsed.
			return DateTime.TryParse(Regex.Match(decoded, "[\\d.\\/\\s:]*").Value, out date);
		}

		/// <summary>
		/// Builds charts credentials only when none exist and a key end date is stored. It reuses
		/// general user info if that parses, else a blank user, and saves it with an enterprise
		/// licence and the stored end date, without touching the update date.
		/// </summary>
		public void MigrateChartsCredentialsIfNeeded()
		{
			var endDate = LoadKeyLicenseEndDate();

			if (!File.Exists(_chartsCredentialsFilePath) && endDate != DateTime.MinValue)
			{
				MinimalUserData user = null;

				try
				{
                    // A General load does not call back into this method, so there is no
                    // recursion.
                    user = JsonConvert.DeserializeObject<MinimalUserData>(LoadUserInfo(UserInfoType.General));
				}
				catch { }
				if (user == null) user = new MinimalUserData();

				user.license = "enterprise";
				user.valid_until = endDate;

				SaveUserInfo(JsonConvert.SerializeObject(user), false, UserInfoType.Charts);
			}
		}
	}
}
