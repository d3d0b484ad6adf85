/*
 * Acts as a client for a set-top-box style web portal. It finds the portal's loader endpoint and
 * version, gets a bearer token, checks the profile, and then loads genres, categories, channels,
 * VOD and series entries and stream links. Every request goes through SendRequestAsync, which adds
 * shared state to each call: user agent, origin as Referer, bearer token, model header, and the
 * mac, language and timezone cookies scoped to cookieDomain. ResolvePortalUrl or LoadPortalAsync
 * therefore sets endpoint, origin and cookieDomain before the loaders run. The loaders fetch a
 * token when none is held, and most confirm the profile before fetching data. Network and parse
 * failures are swallowed and come back as null or empty results.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using libmpv.Extensions;
using libmpv.HttpWeb;
using libmpv.Json;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using static belreren.MainWindow;

public sealed partial class PortalClient : IStreamPortal
{
	/// <summary>
	/// ResolvePortalUrl resets this to Standard on each call. It becomes Extended when the loader
	/// path ends in load.php or the portal lives under stalker_portal.
	/// </summary>
	private StreamKind streamKind = StreamKind.Standard;
	/// <summary>
	/// LoadGenreGroupsAsync sets this to the total channel count, and resets it to 0 before it
	/// starts.
	/// </summary>
	private int pageSize;
	/// <summary>
	/// The position of each entry matters, because the index IndexOfAnyArray returns selects the
	/// switch cases in ResolvePortalUrl. Indices 4 and 5 have no case of their own and take the
	/// default branch, as does -1 when nothing matches.
	/// </summary>
	private readonly string[] portalPaths = new string[]
	{
		"/ministra/",
		"/portalstb/",
		"/magportal/",
		"/magaccess/",
		"/portal.php",
		"/magLoad.php",
		"/stb/",
		"/tek/",
		"/stalker_portal/",
		"/mag/"
	};
	private string mac = string.Empty;
	private string bearerToken = string.Empty;
	private string deviceId2 = "";
	/// <summary>
	/// stbModel and modelNumber are kept in step by SetStbModel. modelNumber feeds the default
	/// firmware string.
	/// </summary>
	private string stbModel = "MAG250";
	private string modelNumber = "250";
	private string portalVersion = "5.3.0";
	private string macAddress = string.Empty;
	private string handshakeRandom = string.Empty;
	private string expiryDate = string.Empty;
	private string serialNumber = string.Empty;
	private string timezone = string.Empty;
	private string language = string.Empty;
	/// <summary>
	/// This holds the timezone already in cookie form, with "/" written as %2F, and goes straight
	/// into the timezone cookie.
	/// </summary>
	private string escapedTimezone = "Europe%2FLondon";
	private string origin = string.Empty;
	private string endpoint = string.Empty;
	private string httpProxy = string.Empty;
	private string cookieDomain = string.Empty;
	private string firmware = string.Empty;
	private HttpRequestMethods httpMethod = HttpRequestMethods.Post;
	/// <summary>
	/// This is the same text SetUserAgent falls back to when given an empty value.
	/// </summary>
	private string userAgent = "Mozilla/5.0 (QtEmbedded; U; Linux; C) AppleWebKit/533.3 (KHTML, like Gecko) MAG200 stbapp ver: 2 rev: 250 Safari/533.3";
	private bool cacheEnabled;
	/// <summary>
	/// This captures the quoted .php path assigned to ajax_loader in a fetched script. For example,
	/// ajax_loader = '/server/load.php' yields "/server/load.php", which FindLinkAsync then trims
	/// of spaces and slashes.
	/// </summary>
	private readonly Regex linkRegex = new Regex("ajax_loader\\s*=.*?['\"]([^'\"]*?\\.php)['\"]", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
	/// <summary>
	/// This captures the quoted value in a var ver = '...' declaration from version.js.
	/// </summary>
	private readonly Regex versionRegex = new Regex("var\\s+ver\\s*=\\s*['\"]([^'\"]+)['\"]", RegexOptions.Compiled);

	/// <summary>
	/// The first call creates the instance and every later call returns that same object, so all
	/// callers share one session state.
	/// </summary>
	public static PortalClient GetInstance()
	{
		return PortalClient.instance ?? (PortalClient.instance = new PortalClient());
	}

	public int GetPageSize()
	{
		return this.pageSize;
	}

	public void SetPageSize(int c)
	{
		this.pageSize = c;
	}

	public HttpRequestMethods GetHttpMethod()
	{
		return this.httpMethod;
	}

	public void SetHttpMethod(HttpRequestMethods c)
	{
		this.httpMethod = c;
	}

	public bool GetCacheEnabled()
	{
		return this.cacheEnabled;
	}

	public void SetCacheEnabled(bool c)
	{
		this.cacheEnabled = c;
	}

	public string GetMac()
	{
		return this.mac;
	}

	public void SetMac(string c)
	{
		this.mac = c.TrimFast();
	}

	public string GetBearerToken()
	{
		return this.bearerToken;
	}

	public void SetBearerToken(string c)
	{
		this.bearerToken = c.TrimFast();
	}

	public string GetDeviceId2()
	{
		return this.deviceId2;
	}

	public void SetDeviceId2(string c)
	{
		this.deviceId2 = c.TrimFast();
	}

	public string GetStbModel()
	{
		return this.stbModel;
	}

	/// <summary>
	/// A name starting with MAG, in any case, gives the digits after it: "MAG254" yields
	/// modelNumber "254". Any other non-empty name, such as "Aura", keeps the name but sets
	/// modelNumber to "250". An empty or blank value restores both defaults.
	/// </summary>
	public void SetStbModel(string c)
	{
		string trimmed = c.TrimFast();
		if (!trimmed.IsNullOrEmpty())
		{
			this.stbModel = trimmed;
			this.modelNumber = (trimmed.StartsWithIgnoreCase("MAG") ? trimmed.UnsafeSubstring(3) : "250");
		}
		else
		{
			this.stbModel = "MAG250";
			this.modelNumber = "250";
		}
	}

	public string GetMacAddress()
	{
		return this.macAddress;
	}

	public void SetMacAddress(string c)
	{
		this.macAddress = c.TrimFast();
	}

	public string GetHandshakeRandom()
	{
		return this.handshakeRandom;
	}

	public void SetHandshakeRandom(string c)
	{
		this.handshakeRandom = c.TrimFast();
	}

	public string GetExpiryDate()
	{
		return this.expiryDate;
	}

	public void SetExpiryDate(string c)
	{
		this.expiryDate = c;
	}

	public string GetSerialNumber()
	{
		return this.serialNumber;
	}

	public void SetSerialNumber(string c)
	{
		this.serialNumber = c;
	}

	public string GetTimezone()
	{
		return this.timezone;
	}

	public void SetTimezone(string c)
	{
		this.timezone = c;
	}

	public string GetLanguage()
	{
		return this.language;
	}

	public void SetLanguage(string c)
	{
		this.language = c;
	}

	public string GetTimezoneCookie()
	{
		return this.escapedTimezone;
	}

	public void SetTimezoneCookie(string c)
	{
		string trimmed = c.TrimFast();
		// An empty value falls back to London. Otherwise slashes are encoded: "America/New_York"
		// becomes "America%2FNew_York".
		this.escapedTimezone = ((!trimmed.IsNullOrEmpty()) ? trimmed.Replace("/", "%2F") : "Europe%2FLondon");
	}

	public string GetOrigin()
	{
		return this.origin;
	}

	public void SetOrigin(string c)
	{
		this.origin = c.TrimFast();
	}

	public string GetEndpoint()
	{
		return this.endpoint;
	}

	public void SetEndpoint(string c)
	{
		this.endpoint = c.TrimFast();
	}

	public string GetUserAgent()
	{
		return this.userAgent;
	}

	public void SetUserAgent(string c)
	{
		string trimmed = c.TrimFast();
		// This undoes JSON-style "\/" and percent-encoded "%2F" so the header carries plain
		// slashes. An empty value restores the default MAG user agent.
		this.userAgent = ((!trimmed.IsNullOrEmpty()) ? trimmed.Replace("\\/", "/").Replace("%2F", "/") : "Mozilla/5.0 (QtEmbedded; U; Linux; C) AppleWebKit/533.3 (KHTML, like Gecko) MAG200 stbapp ver: 2 rev: 250 Safari/533.3");
	}

	public string GetHttpProxy()
	{
		return this.httpProxy;
	}

	public void SetHttpProxy(string c)
	{
		this.httpProxy = c.GetSafeProxy();
	}

	/// <summary>
	/// The default string is built only when firmware is empty, using modelNumber and portalVersion
	/// as they are at that moment, and then cached. Later changes to model or version show up only
	/// after SetFirmware is called with an empty value.
	/// </summary>
	public string GetFirmware()
	{
		if (this.firmware.IsNullOrEmpty())
		{
			this.firmware = "ImageDescription: 0.2.18-r14-pub-" + this.modelNumber + "; ImageDate: Fri Jan 15 15:20:44 EET 2016; PORTAL version: " + this.portalVersion + "; API Version: JS API version: 328; STB API version: 134; Player Engine version: 0x566";
		}
		return this.firmware;
	}

	public void SetFirmware(string c)
	{
		string trimmed = c.TrimFast();
		// A non-empty value is stored percent-encoded by EscapeValue. An empty value stores an
		// empty string, so the next GetFirmware call rebuilds the default.
		this.firmware = ((!trimmed.IsNullOrEmpty()) ? this.EscapeValue(trimmed) : StringExtensions.Empty);
	}

	/// <summary>
	/// This fetches version.js and returns the captured ver value. A non-http URL, an empty
	/// response, no match or any exception all give "5.3.0". The request carries the current origin
	/// as Referer, which is why callers set origin first.
	/// </summary>
	private async Task<string> ExtractPortalVersionAsync(string url, CancellationToken ct)
	{
		if (url.IsHttp())
		{
			try
			{
				string response = await this.SendRequestAsync(url, null, ct);
				if (response.Any())
				{
					Match match = this.versionRegex.Match(response);
					if (match.Success)
					{
						return match.Groups[1].Value.TrimFast();
					}
				}
			}
			catch
			{
			}
		}
		return "5.3.0";
	}

	/// <summary>
	/// This returns a loader URL ending in "?" so query strings can be appended, or null for a
	/// non-http input. It also sets cookieDomain, origin, portalVersion and streamKind. A URL
	/// naming a .php file is used as-is. A directory URL is resolved by reading ajax_loader from
	/// xpcom.common.js. If that fails, a conventional loader path is guessed for the matched
	/// folder.
	/// </summary>
	public async Task<string> ResolvePortalUrl(string url, string suffix, CancellationToken ct)
	{
		this.streamKind = StreamKind.Standard;
		if (!url.IsHttp())
		{
			return null;
		}
		Uri uri = new Uri(url);
		this.cookieDomain = uri.Host;
		string root = uri.Scheme + "://" + this.cookieDomain + ":" + uri.Port.ToString() + "/";
		int pathIndex = url.IndexOfAnyArray(this.portalPaths);
		// Here the given loader is kept, with "?" appended, and only origin and version are
		// derived from the matched folder. Example: ".../stalker_portal/server/load.php" has index
		// 8, so origin is root+"stalker_portal/c/" and streamKind is Extended.
		if (url.EndWithIgnoreCase(".php"))
		{
			if (url.EndWithIgnoreCase("load.php"))
			{
				this.streamKind = StreamKind.Extended;
			}
			string originPath;
			string versionPath;
			switch (pathIndex)
			{
			case 0:
				originPath = "ministra/c/";
				versionPath = "ministra/c/version.js";
				break;
			case 1:
				originPath = "portalstb/c/";
				versionPath = "portalstb/c/version.js";
				break;
			case 2:
				originPath = "magportal/c/";
				versionPath = "magportal/c/version.js";
				break;
			case 3:
				originPath = "magaccess/c/";
				versionPath = "magaccess/c/version.js";
				break;
			case 6:
				originPath = "stb/";
				versionPath = "stb/version.js";
				break;
			case 7:
				originPath = "tek/c/";
				versionPath = "tek/c/version.js";
				break;
			case 8:
				originPath = "stalker_portal/c/";
				versionPath = "stalker_portal/c/version.js";
				break;
			case 9:
				originPath = "mag/";
				versionPath = "mag/version.js";
				break;
			default:
				originPath = "c/";
				versionPath = "c/version.js";
				break;
			}
			// Origin is set before the version fetch so that request is sent with the portal's
			// Referer.
			this.SetOrigin(root + originPath);
			this.portalVersion = await this.ExtractPortalVersionAsync(root + versionPath, ct);
			return url + "?";
		}
		string link = null;
		try
		{
			string prefix;
			// A known folder means one probe. Here link is the base the script is read from, and
			// prefix is the folder holding xpcom.common.js and version.js.
			if (pathIndex != -1)
			{
				switch (pathIndex)
				{
				case 0:
					prefix = "c";
					link = root + "ministra/";
					this.SetOrigin(root + "ministra/c/");
					break;
				case 1:
					prefix = "c";
					link = root + "portalstb/";
					this.SetOrigin(root + "portalstb/c/");
					break;
				case 2:
					prefix = "c";
					link = root + "magportal/";
					this.SetOrigin(root + "magportal/c/");
					break;
				case 3:
					prefix = "c";
					link = root + "magaccess/";
					this.SetOrigin(root + "magaccess/c/");
					break;
				case 6:
					prefix = "stb";
					// For the stb and mag layouts the folder is in prefix, so the base stays at
					// root.
					link = root;
					this.SetOrigin(root + "stb/");
					break;
				case 7:
					prefix = "c";
					link = root + "tek/";
					this.SetOrigin(root + "tek/c/");
					break;
				case 8:
					prefix = "c";
					link = root + "stalker_portal/";
					this.SetOrigin(root + "stalker_portal/c/");
					break;
				case 9:
					prefix = "mag";
					link = root;
					this.SetOrigin(root + "mag/");
					break;
				default:
					prefix = "c";
					link = root;
					this.SetOrigin(root + "c/");
					break;
				}
				// Example for index 0: version comes from root+"ministra/c/version.js", and the
				// script from root+"ministra/c/xpcom.common.js".
				this.portalVersion = await this.ExtractPortalVersionAsync(link + prefix + "/version.js", ct);
				link = await this.FindLinkAsync(link, prefix + "/xpcom.common.js", suffix, ct);
			}
			else
			{
				// When no known folder appears in the URL, each row is tried in order until one
				// yields a loader. A row holds the version base, the base URL for the script, the
				// origin to send, and the script path relative to that base.
				string[][] attempts = new string[][]
				{
					new string[] { root + "c", root, root + "c/", "c/xpcom.common.js" },
					new string[] { root + "ministra/c", root + "ministra/", root + "ministra/c/", "c/xpcom.common.js" },
					new string[] { root + "portalstb/c", root + "portalstb/", root + "portalstb/c/", "c/xpcom.common.js" },
					new string[] { root + "mag", root, root + "mag/", "mag/xpcom.common.js" },
					new string[] { root.TrimFast('/'), root, root + "index.html", "xpcom.common.js" },
					new string[] { root + "magaccess/c", root + "magaccess/", root + "magaccess/c/", "c/xpcom.common.js" },
					new string[] { root + "stalker_portal/c", root, root + "stalker_portal/c/", "stalker_portal/c/xpcom.common.js" },
					new string[] { root + "stb", root, root + "stb/", "stb/xpcom.common.js" },
					new string[] { root + "ministra/stb", root + "ministra/", root + "ministra/stb/", "stb/xpcom.common.js" },
					new string[] { root + "ministra/portal", root + "ministra/", root + "ministra/portal/", "portal/xpcom.common.js" },
					new string[] { root + "magportal/c", root + "magportal/", root + "magportal/c/", "c/xpcom.common.js" }
				};
				// After the loop, prefix keeps the version base of the row that succeeded, or of
				// the last row if none did.
				prefix = null;
				foreach (string[] attempt in attempts)
				{
					prefix = attempt[0];
					link = attempt[1];
					this.SetOrigin(attempt[2]);
					link = await this.FindLinkAsync(link, attempt[3], suffix, ct);
					if (!link.IsNullOrEmpty())
					{
						break;
					}
				}
				if (!link.IsNullOrEmpty())
				{
					this.portalVersion = await this.ExtractPortalVersionAsync(prefix + "/version.js", ct);
				}
			}
			// This fallback runs when script probing found no ajax_loader, whether from the single
			// probe or from all rows. An unmatched URL (index -1) takes the default branch:
			// root+"portal.php?" with origin root+"c/".
			if (link.IsNullOrEmpty())
			{
				switch (pathIndex)
				{
				case 0:
					prefix = root + "ministra/c";
					link = root + "ministra/portal.php?";
					this.SetOrigin(root + "ministra/c/");
					break;
				case 1:
					prefix = root + "portalstb/c";
					link = root + "portalstb/portal.php?";
					this.SetOrigin(root + "portalstb/c/");
					break;
				case 2:
					prefix = root + "magportal/c";
					link = root + "magportal/portal.php?";
					this.SetOrigin(root + "magportal/c/");
					break;
				case 3:
					prefix = root + "magaccess/c";
					link = root + "magaccess/portal.php?";
					this.SetOrigin(root + "magaccess/c/");
					break;
				case 6:
					prefix = root + "stb";
					link = root + "portal.php?";
					this.SetOrigin(root + "stb/");
					break;
				case 7:
					prefix = root + "tek/c";
					link = root + "tek/server/load.php?";
					this.SetOrigin(root + "tek/c/");
					break;
				case 8:
					prefix = root + "stalker_portal/c";
					// The stalker_portal layout uses the Extended stream kind, in step with the
					// .php branch and FindLinkAsync.
					this.streamKind = StreamKind.Extended;
					link = root + "stalker_portal/server/load.php?";
					this.SetOrigin(root + "stalker_portal/c/");
					break;
				case 9:
					prefix = root + "mag";
					link = root + "server/load.php?";
					this.SetOrigin(root + "mag/");
					break;
				default:
					prefix = root + "c";
					link = root + "portal.php?";
					this.SetOrigin(root + "c/");
					break;
				}
				this.portalVersion = await this.ExtractPortalVersionAsync(prefix + "/version.js", ct);
			}
		}
		catch
		{
		}
		// An exception inside the try leaves whatever link was assigned before it, which may be
		// null.
		return link;
	}

	private async Task<string> FindLinkAsync(string baseUrl, string path, string extra, CancellationToken ct)
	{
		string link = null;
		try
		{
			string response = await this.SendRequestAsync(baseUrl + path, null, ct);
			if (response.Any())
			{
				MatchCollection matchCollection = this.linkRegex.Matches(response);
				if (matchCollection.Count > 0)
				{
					// Only the first successful match is used; later ajax_loader assignments are
					// ignored.
					Match match = matchCollection.FirstOrDefaultEnumerable((Match m) => m.Success);
					if (match != null)
					{
						string loaderPath = match.Groups[1].Value.TrimFast(' ', '/');
						if (loaderPath.Any())
						{
							// For script paths under stalker_portal/, the loader path is taken as
							// already complete from root. The extra segment is not applied, and
							// the stream kind becomes Extended.
							if (path.StartsWithQuick("stalker_portal/"))
							{
								this.streamKind = StreamKind.Extended;
								link = baseUrl + loaderPath + "?";
							}
							else
							{
								link = (extra.IsNullOrEmpty() ? (baseUrl + loaderPath + "?") : (baseUrl + extra + loaderPath + "?"));
							}
						}
					}
				}
			}
		}
		catch
		{
		}
		return link;
	}

	/// <summary>
	/// The given URL is first tried directly as the endpoint. If no token comes back, the loader is
	/// resolved without extra and then with "stalker_portal/", taking the first that yields an http
	/// endpoint. A non-http input clears endpoint and cookie domain and returns an empty Mac
	/// playlist.
	/// </summary>
	public async Task<PlaylistData> LoadPortalAsync(string url, CancellationToken ct)
	{
		if (!url.IsHttp())
		{
			this.SetEndpoint(StringExtensions.Empty);
			this.cookieDomain = StringExtensions.Empty;
			return new PlaylistData(null, null, null, null, null, PortalType.Mac, null);
		}
		this.SetEndpoint(url);
		MagUserInfo userInfo = null;
		List<MagGenre> genres = new List<MagGenre>();
		List<MagCategory> vodCategories = new List<MagCategory>();
		List<MagCategory> seriesCategories = new List<MagCategory>();
		MagToken magToken = await this.LoadTokenAsync(ct);
		if (magToken == null)
		{
			this.SetEndpoint(await this.ResolvePortalUrl(url, "", ct));
			if (this.GetEndpoint().IsHttp())
			{
				magToken = await this.LoadTokenAsync(ct);
			}
			else
			{
				this.SetEndpoint(await this.ResolvePortalUrl(url, "stalker_portal/", ct));
				if (this.GetEndpoint().IsHttp())
				{
					magToken = await this.LoadTokenAsync(ct);
				}
			}
		}
		// The token is cleared first. On failure no stale Authorization header is sent, because
		// SendRequestAsync adds it only when the token is non-empty.
		this.SetBearerToken(StringExtensions.Empty);
		string message = null;
		if (magToken != null)
		{
			this.SetBearerToken(magToken.token);
			if (this.GetBearerToken().Any())
			{
				// A null result from LoadProfileAsync means the profile was accepted. Only then
				// are expiry, genres and VOD and series categories loaded.
				message = await this.LoadProfileAsync(ct);
				if (message == null)
				{
					userInfo = new MagUserInfo();
					userInfo.exp_date = await this.LoadAccountExpiryAsync(ct);
					genres = await this.LoadGenresAsync(ct);
					vodCategories = await this.LoadVodCategoriesAsync(ct);
					seriesCategories = await this.LoadSeriesCategoriesAsync(ct);
				}
				else if (message == "Unlimited")
				{
					message = null;
				}
			}
			else if (magToken.cut_off_msg.Any())
			{
				message = magToken.cut_off_msg;
			}
		}
		return new PlaylistData(message, genres, vodCategories, seriesCategories, null, PortalType.Mac, userInfo);
	}

	/// <summary>
	/// This renews the session token. The new token is kept only if the profile check returns null.
	/// If no token is returned, the old one stays. A non-http endpoint clears the token.
	/// </summary>
	public async Task ResetSessionAsync(CancellationToken ct)
	{
		if (!this.GetEndpoint().IsHttp())
		{
			this.SetBearerToken(StringExtensions.Empty);
			return;
		}
		MagToken magToken = await this.LoadTokenAsync(ct);
		if (magToken != null && magToken.token.Any())
		{
			this.SetBearerToken(magToken.token);
			if (await this.LoadProfileAsync(ct) != null)
			{
				this.SetBearerToken(StringExtensions.Empty);
			}
		}
	}

	/// <summary>
	/// This groups live channels by tv_genre_id. Unlike the other loaders, it does not run a
	/// profile check. Channels with no genre id are skipped, but pageSize still counts them. The
	/// result is null when the endpoint is not http or no token or channels are available.
	/// </summary>
	public async Task<Dictionary<string, List<M3UEntry>>> LoadGenreGroupsAsync(CancellationToken ct)
	{
		this.SetPageSize(0);
		if (!this.GetEndpoint().IsHttp())
		{
			return null;
		}
		Dictionary<string, List<M3UEntry>> entriesByGenre = null;
		if (this.GetBearerToken().IsNullOrEmpty())
		{
			MagToken magToken = await this.LoadTokenAsync(ct);
			if (magToken != null)
			{
				this.SetBearerToken(magToken.token);
			}
		}
		if (this.GetBearerToken().Any())
		{
			List<MagChannel> channels = await this.LoadChannelsAsync(ct);
			if (channels != null && channels.Count > 0)
			{
				this.SetPageSize(channels.Count);
				double logoSize = ConfigMng.Instance.LogoSize;
				Visibility logoVisibility = !ConfigMng.Instance.IsLogo ? Visibility.Collapsed : Visibility.Visible;
				entriesByGenre = new Dictionary<string, List<M3UEntry>>();
				Dictionary<string, int> genreCounts = new Dictionary<string, int>();
				AsyncEnumerableExtensions.ForEachEnumerable<MagChannel>(channels, (MagChannel channel) =>
				{
					string genreId = channel.tv_genre_id;
					if (genreId.IsNullOrEmpty())
					{
						return;
					}
					// Index is 1-based and counted per genre. For channels in genres A, B, A, the
					// indexes are 1, 1 and 2.
					int index;
					if (genreCounts.ContainsKey(genreId))
					{
						index = genreCounts[genreId] + 1;
						genreCounts[genreId] = index;
					}
					else
					{
						index = 1;
						genreCounts.Add(genreId, index);
					}
					M3UEntry m3UEntry = new M3UEntry
					{
						Index = index,
						Title = channel.name,
						Url = channel.cmd,
						LogoUrl = channel.logo,
						LogoSize = logoSize,
						Logo = null,
						LogoVisible = logoVisibility,
						Id = channel.id,
						Series = null,
						StreamType = null,
						Description = null,
						GenreId = genreId,
						UseHttpTmpLink = channel.use_http_tmp_link,
						UrlType = UrlTypeEnum.Live
					};
					if (entriesByGenre.ContainsKey(genreId))
					{
						entriesByGenre[genreId].Add(m3UEntry);
					}
					else
					{
						entriesByGenre.Add(genreId, new List<M3UEntry>
						{
							m3UEntry
						});
					}
				}, ct);
			}
		}
		return entriesByGenre;
	}

	public async Task<PlaylistData> LoadAllChannelsAsync(string url, CancellationToken ct)
	{
		// This returns every live channel as one flat list, with each index taken from the
		// iteration. The list stays null if the token or profile step fails.
		if (!this.GetEndpoint().IsHttp() || url.IsNullOrEmpty())
		{
			return new PlaylistData(null, null, null, null, null, PortalType.Mac, null);
		}
		List<M3UEntry> entries = null;
		if (this.GetBearerToken().IsNullOrEmpty())
		{
			MagToken magToken = await this.LoadTokenAsync(ct);
			if (magToken != null)
			{
				this.SetBearerToken(magToken.token);
			}
		}
		if (this.GetBearerToken().Any() && await this.LoadProfileAsync(ct) == null)
		{
			List<MagChannel> channels = await this.LoadChannelsAsync(ct);
			if (channels != null && channels.Count > 0)
			{
				double logoSize = ConfigMng.Instance.LogoSize;
				Visibility logoVisibility = !ConfigMng.Instance.IsLogo ? Visibility.Collapsed : Visibility.Visible;
				entries = new List<M3UEntry>(channels.Count);
				AsyncEnumerableExtensions.ForEachEnumerable<MagChannel>(channels, (MagChannel channel, int i) =>
				{
					entries.Add(new M3UEntry
					{
						Index = i,
						Title = channel.name,
						Url = channel.cmd,
						LogoUrl = channel.logo,
						LogoSize = logoSize,
						Logo = null,
						LogoVisible = logoVisibility,
						Id = channel.id,
						Series = null,
						StreamType = null,
						Description = null,
						GenreId = channel.tv_genre_id,
						UseHttpTmpLink = channel.use_http_tmp_link,
						UrlType = UrlTypeEnum.Live
					});
				}, 1, ct);
			}
		}
		return new PlaylistData(null, entries, null, null, null, PortalType.Mac, null);
	}

	public async Task<PlayEntry> LoadStreamEntryAsync(UrlTypeEnum urlType, string url, string streamId, string channelId, CancellationToken ct)
	{
		// A MAC address is required here, since it supplies the session cookies. When no token is
		// held, one is fetched and cleared again if the profile check rejects it.
		if (this.GetMac().IsNullOrEmpty() || url.IsNullOrEmpty())
		{
			return null;
		}
		string streamUrl = null;
		List<MagEpgItem> epgItems = null;
		try
		{
			if (this.GetBearerToken().IsNullOrEmpty())
			{
				MagToken magToken = await this.LoadTokenAsync(ct);
				if (magToken != null)
				{
					this.SetBearerToken(magToken.token);
				}
				if (await this.LoadProfileAsync(ct) != null)
				{
					this.SetBearerToken(null);
				}
			}
			if (this.GetBearerToken().Any())
			{
				// Spaces in the channel command are encoded so they survive in the request query.
				string cmd = url.Replace(" ", "%20");
				streamUrl = await this.LoadStreamLinkAsync(urlType, cmd, streamId, ct);
				// EPG data is fetched only for non-VOD streams. A missing stream URL makes the
				// whole result null, even if EPG loaded.
				if (urlType != UrlTypeEnum.Vod)
				{
					epgItems = await this.LoadShortEpgAsync(channelId, ct);
				}
			}
		}
		catch
		{
		}
		return streamUrl.IsNullOrEmpty() ? null : new PlayEntry(streamUrl, epgItems);
	}

	public async Task<PlaylistData> LoadPagedPlaylistAsync(string category, int page, CancellationToken ct)
	{
		// This loads the VOD entries of one category after the token and profile checks. Any
		// exception leaves the entry list empty rather than null.
		if (!this.GetEndpoint().IsHttp() || category.IsNullOrEmpty())
		{
			return new PlaylistData(null, null, null, null, null, PortalType.Mac, null);
		}
		List<M3UEntry> entries = new List<M3UEntry>();
		try
		{
			if (this.GetBearerToken().IsNullOrEmpty())
			{
				MagToken magToken = await this.LoadTokenAsync(ct);
				if (magToken != null)
				{
					this.SetBearerToken(magToken.token);
				}
			}
			if (this.GetBearerToken().Any() && await this.LoadProfileAsync(ct) == null)
			{
				entries = await this.LoadVodEntriesAsync(category, ct);
			}
		}
		catch
		{
		}
		return new PlaylistData(null, entries, null, null, null, PortalType.Mac, null);
	}

	public async Task<PlaylistData> LoadSeriesPageAsync(string title, string itemId, string category, int kind, CancellationToken ct)
	{
		if (!this.GetEndpoint().IsHttp() || category.IsNullOrEmpty())
		{
			return new PlaylistData(null, null, null, null, null, PortalType.Mac, null);
		}
		List<M3UEntry> entries = new List<M3UEntry>();
		if (this.GetBearerToken().IsNullOrEmpty())
		{
			MagToken magToken = await this.LoadTokenAsync(ct);
			if (magToken != null)
			{
				this.SetBearerToken(magToken.token);
			}
		}
		if (this.GetBearerToken().Any() && await this.LoadProfileAsync(ct) == null)
		{
			// kind 3 loads a season's episodes, passing the item id both with colons encoded as
			// %3A and raw. kind 2 loads series entries for that item. kind 1 passes "0" as the
			// item id. Any other kind returns an empty list.
			switch (kind)
			{
			case 3:
				entries = await this.LoadSeasonEpisodesAsync(title, itemId.Replace(":", "%3A"), itemId, ct);
				break;
			case 2:
				entries = await this.LoadSeriesEntriesAsync(itemId, category, ct);
				break;
			case 1:
				entries = await this.LoadSeriesEntriesAsync("0", category, ct);
				break;
			}
		}
		return new PlaylistData(null, entries, null, null, null, PortalType.Mac, null);
	}

	public async Task<PlaylistData> LoadGenreChannelsAsync(string genreId, CancellationToken ct)
	{
		// This loads live channels for one genre id after the token and profile checks. Invalid
		// input returns an empty Mac playlist.
		if (!this.GetEndpoint().IsHttp() || genreId.IsNullOrEmpty())
		{
			return new PlaylistData(null, null, null, null, null, PortalType.Mac, null);
		}
		List<M3UEntry> entries = new List<M3UEntry>();
		if (this.GetBearerToken().IsNullOrEmpty())
		{
			MagToken magToken = await this.LoadTokenAsync(ct);
			if (magToken != null)
			{
				this.SetBearerToken(magToken.token);
			}
		}
		if (this.GetBearerToken().Any() && await this.LoadProfileAsync(ct) == null)
		{
			entries = await this.LoadLiveEntriesAsync(genreId, ct);
		}
		return new PlaylistData(null, entries, null, null, null, PortalType.Mac, null);
	}

	/// <summary>
	/// A profile is valid when js is present and has an id, or, without an id, has status 0. For
	/// example, {"js":{"status":1}} is rejected, and a null response or null js is rejected.
	/// </summary>
	private bool IsValidProfile(MagResponse<MagProfile> profile)
	{
		if (((profile != null) ? profile.js : null) != null)
		{
			bool value = profile.js.id.HasValue;
			if (!value)
			{
				value = (profile.js.status.HasValue && profile.js.status.Value == 0);
			}
			if (value)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// This percent-encodes space, colon, semicolon and plus. "version: 5.3.0;" becomes
	/// "version%3A%205.3.0%3B". An empty input returns the default firmware string without encoding
	/// it, and an exception during the loop also falls back to that default.
	/// </summary>
	private string EscapeValue(string value)
	{
		string result;
		if (value.IsNullOrEmpty())
		{
			result = "ImageDescription: 0.2.18-r14-pub-" + this.modelNumber + "; ImageDate: Fri Jan 15 15:20:44 EET 2016; PORTAL version: " + this.portalVersion + "; API Version: JS API version: 328; STB API version: 134; Player Engine version: 0x566";
		}
		else
		{
			int length = value.Length;
			StringBuilder stringBuilder = new StringBuilder(320);
			try
			{
				for (int i = 0; i < length; i++)
				{
					char c = value[i];
					switch (c)
					{
					case ' ':
						stringBuilder.Append("%20");
						break;
					case ':':
						stringBuilder.Append("%3A");
						break;
					case ';':
						stringBuilder.Append("%3B");
						break;
					case '+':
						stringBuilder.Append("%2B");
						break;
					default:
						stringBuilder.Append(c);
						break;
					}
				}
			}
			catch
			{
				stringBuilder.Length = 0;
				stringBuilder.Append("ImageDescription: 0.2.18-r14-pub-" + this.modelNumber + "; ImageDate: Fri Jan 15 15:20:44 EET 2016; PORTAL version: " + this.portalVersion + "; API Version: JS API version: 328; STB API version: 134; Player Engine version: 0x566");
			}
			result = stringBuilder.ToString();
		}
		return result;
	}

	private async Task<T> RequestJsonAsync<T>(string url, string body, CancellationToken ct)
	{
		try
		{
			string response = await this.SendRequestAsync(url, body, ct);
			// A null or empty response gives default(T). So does a deserialization exception,
			// caught below.
			return response.IsNullOrEmpty() ? default(T) : JsonSerializer.DeserializeObject<T>(response);
		}
		catch
		{
		}
		return default(T);
	}

	/// <summary>
	/// Each call uses a new client configured from current state. Cookies are sent only when a MAC
	/// is set, with colons encoded, so "00:1A" becomes "00%3A1A". A body is POSTed only when the
	/// method is not GET. Otherwise it is appended to the URL, so an endpoint ending in "?" plus
	/// "a=b" forms the query. Any failure returns null.
	/// </summary>
	private async Task<string> SendRequestAsync(string url, string body, CancellationToken ct)
	{
		string response;
		try
		{
			using (HttpClientEx client = new HttpClientEx())
			{
				client.Timeout = 6000;
				client.UserAgent = this.GetUserAgent();
				client.Referer = this.GetOrigin();
				client.Accept = "*/*";
				client.AutomaticDecompression = (DecompressionMethods.GZip | DecompressionMethods.Deflate);
				client.HttpProxy = this.GetHttpProxy();
				if (this.GetBearerToken().Any())
				{
					client.PreAuthenticate = true;
					client.AddHeader("Authorization", "Bearer " + this.GetBearerToken());
				}
				client.AddHeader("Connection", "Keep-Alive");
				client.AddHeader("X-User-Agent", "Model: " + this.GetStbModel() + "; Link: WiFi");
				if (this.GetMac().Any())
				{
					client.AddCookie("mac", this.GetMac().Replace(":", "%3A"), this.cookieDomain);
					client.AddCookie("stb_lang", "en", this.cookieDomain);
					client.AddCookie("timezone", this.GetTimezoneCookie(), this.cookieDomain);
				}
				bool noBody = body.IsNullOrEmpty();
				if (this.GetHttpMethod() != HttpRequestMethods.Get && !noBody)
				{
					response = await client.PostStringAsync(url, body, ct);
				}
				else
				{
					response = await client.GetStringAsync(!noBody ? (url + body) : url, ct);
				}
			}
		}
		catch
		{
			response = null;
		}
		return response;
	}

	/// <summary>
	/// This is a plain GET that sends Referer, Accept and proxy but no user agent, token, model
	/// header or cookies. Failures give default(T).
	/// </summary>
	private async Task<T> GetJsonAsync<T>(string url, CancellationToken ct)
	{
		T result = default(T);
		try
		{
			using (HttpClientEx client = new HttpClientEx())
			{
				client.Referer = this.GetOrigin();
				client.Accept = "*/*";
				client.AutomaticDecompression = (DecompressionMethods.GZip | DecompressionMethods.Deflate);
				client.HttpProxy = this.GetHttpProxy();
				client.AddHeader("Connection", "Keep-Alive");
				string response = await client.GetStringAsync(url, ct);
				result = (response.IsNullOrEmpty() ? default(T) : JsonSerializer.DeserializeObject<T>(response));
			}
		}
		catch
		{
		}
		return result;
	}

	/// <summary>
	/// This backs GetInstance and stays null until the first call.
	/// </summary>
	private static PortalClient instance;
}
