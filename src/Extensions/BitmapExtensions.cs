/*
 * Turns an image URL or a local file path into an ImageSource. The remote path downloads bytes
 * through HttpClientEx using the portal proxy, checks the first bytes with ImageEx.IsKnownImage,
 * and decodes only the first frame. A non-HTTP URL, a rejected buffer or any exception yields
 * null. The local path decodes on a worker thread.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using libmpv.Extensions;
using libmpv.HttpWeb;

namespace belreren.Extensions
{
	static class BitmapExtensions
	{
		/// <summary>
		/// Загрузка картинки по ссылке
		/// </summary>
		public static async Task<ImageSource> DownloadRemoteImageAsync(this string url, string userAgent, CancellationToken ct, int timeout = 0)
		{
			if (!url.IsHttp())
			{
				return null;
			}

			try
			{
				ImageSource result = null;

				using (var client = new HttpClientEx())
				{
					client.UserAgent = userAgent;
					// A timeout of 0 or less leaves the client's own default in place.
					if (timeout > 0)
					{
						client.Timeout = timeout;
					}
					client.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
					client.HttpProxy = PortalClient.GetInstance().GetHttpProxy();

					var buffer = await client.GetBytesAsync(url, ct);

					if (buffer != null)
					{
						// Buffers of three bytes or fewer are rejected before the signature check.
						if (buffer.Length > 3)
						{
							// Decoding is skipped if cancellation was requested while the bytes
							// were downloading.
							if (ct.IsCancellationRequested == false && ImageEx.IsKnownImage(buffer[0], buffer[1], buffer[2]))
							{
								BitmapDecoder img = BitmapDecoder.Create(new MemoryStream(buffer), BitmapCreateOptions.None, BitmapCacheOption.Default);
								if (img.Frames.Count > 0)
								{
									result = img.Frames[0];
								}
							}
						}
					}
				}

				return result;
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Загрузка картинки из локального файла
		/// </summary>
		public static async Task<ImageSource> LoadImage(this string filePath)
		{
			return await Task.Run(() =>
			{
				BitmapFrame bitmap = BitmapFrame.Create(
					new Uri(filePath),
					BitmapCreateOptions.IgnoreColorProfile,
					BitmapCacheOption.OnLoad
				);
				// Freezing lets a bitmap created on the thread-pool thread be used from the UI
				// thread. OnLoad reads the file fully at creation.
				bitmap.Freeze();
				return bitmap;
			});
		}
	}
}
