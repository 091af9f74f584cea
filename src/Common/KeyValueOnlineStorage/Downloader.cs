/*
 * Runs one WWW request per Download call as a UniRx coroutine, passes the finished request to the
 * callback, then disposes it, so callers must read its results inside the callback.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace Common.KeyValueOnlineStorage
{
	public class Downloader : MonoBehaviour
	{
		public static void Download(string url, WWWForm form, Action<WWW> callback)
		{
			Observable.FromCoroutine(() => DownloadRoutine(url, form, callback)).Subscribe();
		}
			
		private static System.Collections.IEnumerator DownloadRoutine(string url, WWWForm form, Action<WWW> callback)
		{
			WWW www = new WWW(url, form);
			yield return www;

			if (callback != null)
				callback(www);

			www.Dispose();
		}
	}
}
