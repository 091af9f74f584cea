/*
 * Gets and sets values in a remote key-value store by posting a form through Downloader. The
 * endpoint comes from the KEY_VALUE_SERVICE_URL environment variable, falling back to the
 * constant.
 */
using System;
using UniRx;
using UnityEngine;

namespace Common.KeyValueOnlineStorage
{
	public static class KeyValueService
	{
		private const string SERVICE_URL = "https://script.google.com/macros/s/YOUR_SCRIPT_ID/exec";
		private static string ServiceUrl => Environment.GetEnvironmentVariable("KEY_VALUE_SERVICE_URL") ?? SERVICE_URL;

		public static void SetValueAsync(string key, string value, Action<bool, string> callback)
		{
			Execute("set", key, value, callback);
		}

		public static void GetValueAsync(string key, Action<bool, string> callback)
		{
			Execute("get", key, string.Empty, callback);
		}

		private static void Execute(string method, string key, string value, Action<bool, string> callback)
		{
			WWWForm form = new WWWForm();
			// The operation travels as a field name with an empty value; get sends an empty value
			// field.
			form.AddField(method, string.Empty);
			form.AddField("key", key);
			form.AddField("value", value);

			Downloader.Download(ServiceUrl, form, (www) =>
			{
				// Success means an empty error; the callback gets the response text, or the error
				// text on failure.
				bool success = string.IsNullOrEmpty(www.error);
				string result = success ? www.text : www.error;
				callback(success, result);
			});
		}
	}
}
