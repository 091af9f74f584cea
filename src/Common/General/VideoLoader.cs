using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

namespace Common.General
{
    /// <summary>
    /// Загрузчик видео файла в память устройства
    /// </summary>
    public sealed class VideoLoader : IDisposable
    {
        /// <summary>
        /// Ссылка для загрузки
        /// </summary>
        string strURL;
        /// <summary>
        /// Колбек выполнения загрузки
        /// </summary>
        Action<string> onComplete;
        /// <summary>
        /// Колбек об ошибке
        /// </summary>
        Action onErrorGot;
        /// <summary>
        /// Связь необходимая для отмены загрузки
        /// </summary>
        IDisposable disposable;
        /// <summary>
        /// Загружаем ли в данный момент
        /// </summary>
        bool downloading;
        /// <summary>
        /// Запрос текущей загрузки
        /// </summary>
        WWW www;

        /// <summary>
        /// Загрузить
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="onReady">Колбек выполнения</param>
		/// <param name="onError">Колбек ошибки</param>
        public void Load(string url, Action<string> onReady, Action onError)
		{
			strURL = url;
			onComplete = onReady;
			onErrorGot = onError;

			// The cache file name is the URL's last segment, keeping its leading slash, with the
			// query string removed. For example, ".../clips/intro.mp4?v=2" becomes
			// "<persistentDataPath>/Data/intro.mp4".
			var fileName = strURL.Substring(strURL.LastIndexOf("/"));
			var queryIndex = strURL.LastIndexOf("?");
			if (queryIndex >= 0)
			{
				fileName = fileName.Replace(strURL.Substring(queryIndex), String.Empty);
			}
			var path = String.Format("{0}/Data{1}", Application.persistentDataPath, fileName);


			// A cached file is passed to onReady at once. Nothing is downloaded and the error
			// callback is never called.
			if (File.Exists(path))
			{
				onReady(String.Format("file://{0}", path));
			}
			else
			{
				// A new download first cancels the subscription of the previous one.
				if (disposable != null)
				{
					disposable.Dispose();
				}
				if (www != null)
				{
					www.Dispose();
				}
				downloading = false;

				disposable = Observable.FromCoroutine(DownloadVideo).Subscribe();
			}
		}
        /// <summary>
        /// Загрузить видео
        /// </summary>
        /// <returns>Корутина</returns>
		private IEnumerator DownloadVideo ()
		{
			
			if (downloading)
				yield break;
			downloading = true;

			www = new WWW(strURL);
			while (!www.isDone)
			{
				yield return null;
			}

			yield return www;

			if (String.IsNullOrEmpty(www.error))
			{
				// This must build the same path as Load does, so that a later Load finds the saved
				// file.
				var fileName = strURL.Substring(strURL.LastIndexOf("/"));
				var queryIndex = strURL.LastIndexOf("?");
				if (queryIndex >= 0)
				{
					fileName = fileName.Replace(strURL.Substring(queryIndex),String.Empty);
				}

				// The Data folder is created on the first save, because WriteAllBytes throws when
				// the folder is missing.
				if (!Directory.Exists (Application.persistentDataPath+"/Data")) 
				{
					Directory.CreateDirectory (Application.persistentDataPath+"/Data");
				}

				var filePath = String.Format ("{0}/Data{1}",Application.persistentDataPath,fileName);
				File.WriteAllBytes(filePath, www.bytes);

				if (onComplete != null)
				{
					onComplete(String.Format("file://{0}", filePath));
				}
			}		
			else
			{
				Debug.LogError(www.error);

				if (onErrorGot != null)
				{
					onErrorGot();
				}
			}

			www.Dispose();
			www = null;
			downloading = false;
			Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// This cancels the running download, releases its request and clears both callbacks, so a
		/// finished download reports to no one.
		/// </summary>
		public void Dispose()
		{

			if (disposable != null)
			{
				disposable.Dispose();
			}
			if (www != null)
			{
				www.Dispose();
			}
			downloading = false;


			onComplete = null;
			onErrorGot = null;
		}
    }
}
