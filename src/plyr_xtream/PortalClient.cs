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
	private StreamKind streamKind = StreamKind.Standard;
	private int pageSize;
	private readonly string[] portalPaths = new string[]
	{
		StringResolver.Decode(1224106130),
		StringResolver.Decode(1224106089),
		StringResolver.Decode(1224106104),
		StringResolver.Decode(1224106058),
		StringResolver.Decode(1224106073),
		StringResolver.Decode(1224106024),
		StringResolver.Decode(1224106034),
		StringResolver.Decode(1224105989),
		StringResolver.Decode(1224105993),
		StringResolver.Decode(1224106008)
	};
	private string baseUrl = string.Empty;
	private string host = string.Empty;
	private string username = StringResolver.Decode(1224106473);
	private string password = StringResolver.Decode(1224110060);
	private string model = StringResolver.Decode(1224110065);
	private string portalVersion = StringResolver.Decode(1224104012);
	private string macAddress = string.Empty;
	private string token = string.Empty;
	private string expiryDate = string.Empty;
	private string serialNumber = string.Empty;
	private string timezone = string.Empty;
	private string language = string.Empty;
	private string referrer = StringResolver.Decode(1224110075);
	private string origin = string.Empty;
	private string cookie = string.Empty;
	private string contentType = string.Empty;
	private string cookieDomain = string.Empty;
	private string authorization = string.Empty;
	private HttpRequestMethods httpMethod = HttpRequestMethods.Post;
	private string acceptHeader = StringResolver.Decode(1224110032);
	private bool cacheEnabled;
	private readonly Regex linkRegex = new Regex(StringResolver.Decode(1224109909), RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
	private readonly Regex tokenRegex = new Regex(StringResolver.Decode(1224109802), RegexOptions.Compiled);

	public static IStreamPortal GetInstance()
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

	public string GetBaseUrl()
	{
		return this.baseUrl;
	}

	public void SetBaseUrl(string c)
	{
		this.baseUrl = c.TrimFast();
	}

	public string GetHost()
	{
		return this.host;
	}

	public void SetHost(string c)
	{
		this.host = c.TrimFast();
	}

	public string GetUsername()
	{
		return this.username;
	}

	public void SetUsername(string c)
	{
		this.username = c.TrimFast();
	}

	public string GetPassword()
	{
		return this.password;
	}

	public void SetPassword(string c)
	{
		string text = c.TrimFast();
		bool flag = !text.IsNullOrEmpty();
		if (flag)
		{
			this.password = text;
			this.model = (text.StartsWithIgnoreCase(StringResolver.Decode(1224109774)) ? text.UnsafeSubstring(3) : StringResolver.Decode(1224110065));
		}
		else
		{
			this.password = StringResolver.Decode(1224110060);
			this.model = StringResolver.Decode(1224110065);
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

	public string GetToken()
	{
		return this.token;
	}

	public void SetToken(string c)
	{
		this.token = c.TrimFast();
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

	public string GetReferrer()
	{
		return this.referrer;
	}

	public void SetReferrer(string c)
	{
		string text = c.TrimFast();
		this.referrer = ((!text.IsNullOrEmpty()) ? text.Replace(StringResolver.Decode(1224101918), StringResolver.Decode(1224109776)) : StringResolver.Decode(1224110075));
	}

	public string GetOrigin()
	{
		return this.origin;
	}

	public void SetOrigin(string c)
	{
		this.origin = c.TrimFast();
	}

	public string GetCookie()
	{
		return this.cookie;
	}

	public void SetCookie(string c)
	{
		this.cookie = c.TrimFast();
	}

	public string GetAcceptHeader()
	{
		return this.acceptHeader;
	}

	public void SetAcceptHeader(string c)
	{
		string text = c.TrimFast();
		this.acceptHeader = ((!text.IsNullOrEmpty()) ? text.Replace(StringResolver.Decode(1224105889), StringResolver.Decode(1224101918)).Replace(StringResolver.Decode(1224105898), StringResolver.Decode(1224101918)) : StringResolver.Decode(1224110032));
	}

	public string GetContentType()
	{
		return this.contentType;
	}

	public void SetContentType(string c)
	{
		this.contentType = c.GetSafeProxy();
	}

	public string GetAuthorization()
	{
		bool flag = this.authorization.IsNullOrEmpty();
		if (flag)
		{
			this.authorization = StringResolver.Decode(1224109786) + this.model + StringResolver.Decode(1224109698) + this.portalVersion + StringResolver.Decode(1224109613);
		}
		return this.authorization;
	}

	public void SetAuthorization(string c)
	{
		string text = c.TrimFast();
		this.authorization = ((!text.IsNullOrEmpty()) ? this.EscapeValue(text) : StringExtensions.Empty);
	}

	private async Task<string> ExtractTokenAsync(string url, CancellationToken ct)
	{
		if (url.IsHttp())
		{
			try
			{
				string response = await this.SendRequestAsync(url, null, ct);
				if (response.Any())
				{
					Match match = this.tokenRegex.Match(response);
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
		return StringResolver.Decode(1224104012);
	}

	public async Task<string> ResolvePortalUrl(string url, string suffix, CancellationToken ct)
	{
		this.streamKind = StreamKind.Standard;
		if (!url.IsHttp())
		{
			return null;
		}
		Uri uri = new Uri(url);
		this.cookieDomain = uri.Host;
		string root = uri.Scheme + StringResolver.Decode(1224101900) + this.cookieDomain + StringResolver.Decode(1224101910) + uri.Port.ToString() + StringResolver.Decode(1224101918);
		int pathIndex = url.IndexOfAnyArray(this.portalPaths);
		if (url.EndWithIgnoreCase(StringResolver.Decode(1224105726)))
		{
			if (url.EndWithIgnoreCase(StringResolver.Decode(1224105665)))
			{
				this.streamKind = StreamKind.Extended;
			}
			string originPath;
			string versionPath;
			switch (pathIndex)
			{
			case 0:
				originPath = StringResolver.Decode(1224105683);
				versionPath = StringResolver.Decode(1224105661);
				break;
			case 1:
				originPath = StringResolver.Decode(1224105631);
				versionPath = StringResolver.Decode(1224105585);
				break;
			case 2:
				originPath = StringResolver.Decode(1224105547);
				versionPath = StringResolver.Decode(1224105512);
				break;
			case 3:
				originPath = StringResolver.Decode(1224105485);
				versionPath = StringResolver.Decode(1224105447);
				break;
			case 6:
				originPath = StringResolver.Decode(1224105465);
				versionPath = StringResolver.Decode(1224105429);
				break;
			case 7:
				originPath = StringResolver.Decode(1224105377);
				versionPath = StringResolver.Decode(1224105406);
				break;
			case 8:
				originPath = StringResolver.Decode(1224105355);
				versionPath = StringResolver.Decode(1224105315);
				break;
			case 9:
				originPath = StringResolver.Decode(1224105339);
				versionPath = StringResolver.Decode(1224105296);
				break;
			default:
				originPath = StringResolver.Decode(1224105261);
				versionPath = StringResolver.Decode(1224105272);
				break;
			}
			this.SetOrigin(root + originPath);
			this.portalVersion = await this.ExtractTokenAsync(root + versionPath, ct);
			return url + StringResolver.Decode(1224105882);
		}
		string link = null;
		try
		{
			string prefix;
			if (pathIndex != -1)
			{
				switch (pathIndex)
				{
				case 0:
					prefix = StringResolver.Decode(1224105227);
					link = root + StringResolver.Decode(1224105235);
					this.SetOrigin(root + StringResolver.Decode(1224105683));
					break;
				case 1:
					prefix = StringResolver.Decode(1224105227);
					link = root + StringResolver.Decode(1224105193);
					this.SetOrigin(root + StringResolver.Decode(1224105631));
					break;
				case 2:
					prefix = StringResolver.Decode(1224105227);
					link = root + StringResolver.Decode(1224105215);
					this.SetOrigin(root + StringResolver.Decode(1224105547));
					break;
				case 3:
					prefix = StringResolver.Decode(1224105227);
					link = root + StringResolver.Decode(1224105160);
					this.SetOrigin(root + StringResolver.Decode(1224105485));
					break;
				case 6:
					prefix = StringResolver.Decode(1224105182);
					link = root;
					this.SetOrigin(root + StringResolver.Decode(1224105465));
					break;
				case 7:
					prefix = StringResolver.Decode(1224105227);
					link = root + StringResolver.Decode(1224105127);
					this.SetOrigin(root + StringResolver.Decode(1224105377));
					break;
				case 8:
					prefix = StringResolver.Decode(1224105227);
					link = root + StringResolver.Decode(1224105876);
					this.SetOrigin(root + StringResolver.Decode(1224105355));
					break;
				case 9:
					prefix = StringResolver.Decode(1224105130);
					link = root;
					this.SetOrigin(root + StringResolver.Decode(1224105339));
					break;
				default:
					prefix = StringResolver.Decode(1224105227);
					link = root;
					this.SetOrigin(root + StringResolver.Decode(1224105261));
					break;
				}
				this.portalVersion = await this.ExtractTokenAsync(link + prefix + StringResolver.Decode(1224105148), ct);
				link = await this.FindLinkAsync(link, prefix + StringResolver.Decode(1224105102), suffix, ct);
			}
			else
			{
				string[][] attempts = new string[][]
				{
					new string[] { root + StringResolver.Decode(1224105227), root, root + StringResolver.Decode(1224105261), StringResolver.Decode(1224105061) },
					new string[] { root + StringResolver.Decode(1224105085), root + StringResolver.Decode(1224105235), root + StringResolver.Decode(1224105683), StringResolver.Decode(1224105061) },
					new string[] { root + StringResolver.Decode(1224105044), root + StringResolver.Decode(1224105193), root + StringResolver.Decode(1224105631), StringResolver.Decode(1224105061) },
					new string[] { root + StringResolver.Decode(1224105130), root, root + StringResolver.Decode(1224105339), StringResolver.Decode(1224105051) },
					new string[] { root.TrimFast('/'), root, root + StringResolver.Decode(1224105021), StringResolver.Decode(1224104974) },
					new string[] { root + StringResolver.Decode(1224104932), root + StringResolver.Decode(1224105160), root + StringResolver.Decode(1224105485), StringResolver.Decode(1224105061) },
					new string[] { root + StringResolver.Decode(1224104939), root, root + StringResolver.Decode(1224105355), StringResolver.Decode(1224104952) },
					new string[] { root + StringResolver.Decode(1224105182), root, root + StringResolver.Decode(1224105465), StringResolver.Decode(1224104925) },
					new string[] { root + StringResolver.Decode(1224104886), root + StringResolver.Decode(1224105235), root + StringResolver.Decode(1224104846), StringResolver.Decode(1224104925) },
					new string[] { root + StringResolver.Decode(1224104809), root + StringResolver.Decode(1224105235), root + StringResolver.Decode(1224104770), StringResolver.Decode(1224104750) },
					new string[] { root + StringResolver.Decode(1224104704), root + StringResolver.Decode(1224105215), root + StringResolver.Decode(1224105547), StringResolver.Decode(1224105061) }
				};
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
					this.portalVersion = await this.ExtractTokenAsync(prefix + StringResolver.Decode(1224105148), ct);
				}
			}
			if (link.IsNullOrEmpty())
			{
				switch (pathIndex)
				{
				case 0:
					prefix = root + StringResolver.Decode(1224105085);
					link = root + StringResolver.Decode(1224104722);
					this.SetOrigin(root + StringResolver.Decode(1224105683));
					break;
				case 1:
					prefix = root + StringResolver.Decode(1224105044);
					link = root + StringResolver.Decode(1224104696);
					this.SetOrigin(root + StringResolver.Decode(1224105631));
					break;
				case 2:
					prefix = root + StringResolver.Decode(1224104704);
					link = root + StringResolver.Decode(1224104670);
					this.SetOrigin(root + StringResolver.Decode(1224105547));
					break;
				case 3:
					prefix = root + StringResolver.Decode(1224104932);
					link = root + StringResolver.Decode(1224104639);
					this.SetOrigin(root + StringResolver.Decode(1224105485));
					break;
				case 6:
					prefix = root + StringResolver.Decode(1224105182);
					link = root + StringResolver.Decode(1224104605);
					this.SetOrigin(root + StringResolver.Decode(1224105465));
					break;
				case 7:
					prefix = root + StringResolver.Decode(1224104559);
					link = root + StringResolver.Decode(1224104561);
					this.SetOrigin(root + StringResolver.Decode(1224105377));
					break;
				case 8:
					prefix = root + StringResolver.Decode(1224104939);
					this.streamKind = StreamKind.Extended;
					link = root + StringResolver.Decode(1224104527);
					this.SetOrigin(root + StringResolver.Decode(1224105355));
					break;
				case 9:
					prefix = root + StringResolver.Decode(1224105130);
					link = root + StringResolver.Decode(1224104538);
					this.SetOrigin(root + StringResolver.Decode(1224105339));
					break;
				default:
					prefix = root + StringResolver.Decode(1224105227);
					link = root + StringResolver.Decode(1224104605);
					this.SetOrigin(root + StringResolver.Decode(1224105261));
					break;
				}
				this.portalVersion = await this.ExtractTokenAsync(prefix + StringResolver.Decode(1224105148), ct);
			}
		}
		catch
		{
		}
		return link;
	}

	private async Task<string> FindLinkAsync(string baseUrl, string path, string extra, CancellationToken ct)
	{
		string link = null;
		try
		{
			string response = await this.SendRequestAsync(baseUrl + path, null, ct);
			bool flag = response.Any();
			if (flag)
			{
				MatchCollection matchCollection = this.linkRegex.Matches(response);
				bool flag2 = matchCollection.Count > 0;
				if (flag2)
				{
					Match match = matchCollection.FirstOrDefaultEnumerable((Match m) => m.Success);
					bool flag3 = match != null;
					if (flag3)
					{
						string text = match.Groups[1].Value.TrimFast(' ', '/');
						bool flag4 = text.Any();
						if (flag4)
						{
							bool flag5 = path.StartsWithQuick(StringResolver.Decode(1224105876));
							if (flag5)
							{
								this.streamKind = StreamKind.Extended;
								link = baseUrl + text + StringResolver.Decode(1224105882);
							}
							else
							{
								link = (extra.IsNullOrEmpty() ? (baseUrl + text + StringResolver.Decode(1224105882)) : (baseUrl + extra + text + StringResolver.Decode(1224105882)));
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

	public async Task<PlaylistData> LoadPortalAsync(string url, CancellationToken ct)
	{
		if (!url.IsHttp())
		{
			this.SetCookie(StringExtensions.Empty);
			this.cookieDomain = StringExtensions.Empty;
			return new PlaylistData(null, null, null, null, null, PortalType.Mac, null);
		}
		this.SetCookie(url);
		MagUserInfo userInfo = null;
		List<MagGenre> genres = new List<MagGenre>();
		List<MagCategory> liveCategories = new List<MagCategory>();
		List<MagCategory> vodCategories = new List<MagCategory>();
		MagToken magToken = await this.LoadTokenAsync(ct);
		if (magToken == null)
		{
			this.SetCookie(await this.ResolvePortalUrl(url, StringResolver.Decode(1224104047), ct));
			if (this.GetCookie().IsHttp())
			{
				magToken = await this.LoadTokenAsync(ct);
			}
			else
			{
				this.SetCookie(await this.ResolvePortalUrl(url, StringResolver.Decode(1224104048), ct));
				if (this.GetCookie().IsHttp())
				{
					magToken = await this.LoadTokenAsync(ct);
				}
			}
		}
		this.SetHost(StringExtensions.Empty);
		string message = null;
		if (magToken != null)
		{
			this.SetHost(magToken.token);
			if (this.GetHost().Any())
			{
				message = await this.LoadProfileAsync(ct);
				if (message == null)
				{
					userInfo = new MagUserInfo();
					userInfo.exp_date = await this.LoadAccountExpiryAsync(ct);
					genres = await this.LoadGenresAsync(ct);
					liveCategories = await this.LoadLiveCategoriesAsync(ct);
					vodCategories = await this.LoadVodCategoriesAsync(ct);
				}
				else if (message == StringResolver.Decode(1224104058))
				{
					message = null;
				}
			}
			else if (magToken.cut_off_msg.Any())
			{
				message = magToken.cut_off_msg;
			}
		}
		return new PlaylistData(message, genres, liveCategories, vodCategories, null, PortalType.Mac, userInfo);
	}

	public async Task ResetSessionAsync(CancellationToken ct)
	{
		if (!this.GetCookie().IsHttp())
		{
			this.SetHost(StringExtensions.Empty);
			return;
		}
		MagToken magToken = await this.LoadTokenAsync(ct);
		if (magToken != null && magToken.token.Any())
		{
			this.SetHost(magToken.token);
			if (await this.LoadProfileAsync(ct) != null)
			{
				this.SetHost(StringExtensions.Empty);
			}
		}
	}

	public async Task<Dictionary<string, List<M3UEntry>>> LoadGenreGroupsAsync(CancellationToken ct)
	{
		this.SetPageSize(0);
		if (!this.GetCookie().IsHttp())
		{
			return null;
		}
		Dictionary<string, List<M3UEntry>> entriesByGenre = null;
		if (this.GetHost().IsNullOrEmpty())
		{
			MagToken magToken = await this.LoadTokenAsync(ct);
			if (magToken != null)
			{
				this.SetHost(magToken.token);
			}
		}
		if (this.GetHost().Any())
		{
			List<MagChannel> channels = await this.LoadChannelsAsync(ct);
			if (channels != null && channels.Count > 0)
			{
				this.SetPageSize(channels.Count);
				double logoSize = ConfigMng.Instance.LogoSize;
				Visibility logoVisibility = !ConfigMng.Instance.IsLogo ? Visibility.Collapsed : Visibility.Visible;
				entriesByGenre = new Dictionary<string, List<M3UEntry>>();
				Dictionary<string, int> genreCounts = new Dictionary<string, int>();
				AsyncEnumerableExtensions.ForEachEnumerable<MagChannel>(channels, (MagChannel c) =>
				{
					string text = c.tv_genre_id;
					if (text.IsNullOrEmpty())
					{
						return;
					}
					int num;
					if (genreCounts.ContainsKey(text))
					{
						num = genreCounts[text] + 1;
						genreCounts[text] = num;
					}
					else
					{
						num = 1;
						genreCounts.Add(text, num);
					}
					M3UEntry m3UEntry = new M3UEntry
					{
						Index = num,
						Title = c.name,
						Url = c.cmd,
						LogoUrl = c.logo,
						LogoSize = logoSize,
						Logo = null,
						LogoVisible = logoVisibility,
						Id = c.id,
						Series = null,
						StreamType = null,
						Description = null,
						GenreId = text,
						UseHttpTmpLink = c.use_http_tmp_link,
						UrlType = UrlTypeEnum.Live
					};
					if (entriesByGenre.ContainsKey(text))
					{
						entriesByGenre[text].Add(m3UEntry);
					}
					else
					{
						entriesByGenre.Add(text, new List<M3UEntry>
						{
							m3UEntry
						});
					}
				}, ct);
			}
		}
		return entriesByGenre;
	}

	public async Task<PlaylistData> LoadHostPlaylistAsync(string url, CancellationToken ct)
	{
		if (!this.GetCookie().IsHttp() || url.IsNullOrEmpty())
		{
			return new PlaylistData(null, null, null, null, null, PortalType.Mac, null);
		}
		List<M3UEntry> entries = null;
		if (this.GetHost().IsNullOrEmpty())
		{
			MagToken magToken = await this.LoadTokenAsync(ct);
			if (magToken != null)
			{
				this.SetHost(magToken.token);
			}
		}
		if (this.GetHost().Any() && await this.LoadProfileAsync(ct) == null)
		{
			List<MagChannel> channels = await this.LoadChannelsAsync(ct);
			if (channels != null && channels.Count > 0)
			{
				double logoSize = ConfigMng.Instance.LogoSize;
				Visibility logoVisibility = !ConfigMng.Instance.IsLogo ? Visibility.Collapsed : Visibility.Visible;
				entries = new List<M3UEntry>(channels.Count);
				AsyncEnumerableExtensions.ForEachEnumerable<MagChannel>(channels, (MagChannel c, int i) =>
				{
					entries.Add(new M3UEntry
					{
						Index = i,
						Title = c.name,
						Url = c.cmd,
						LogoUrl = c.logo,
						LogoSize = logoSize,
						Logo = null,
						LogoVisible = logoVisibility,
						Id = c.id,
						Series = null,
						StreamType = null,
						Description = null,
						GenreId = c.tv_genre_id,
						UseHttpTmpLink = c.use_http_tmp_link,
						UrlType = UrlTypeEnum.Live
					});
				}, 1, ct);
			}
		}
		return new PlaylistData(null, entries, null, null, null, PortalType.Mac, null);
	}

	public async Task<PlayEntry> LoadStreamEntryAsync(UrlTypeEnum urlType, string url, string streamId, string categoryId, CancellationToken ct)
	{
		if (this.GetBaseUrl().IsNullOrEmpty() || url.IsNullOrEmpty())
		{
			return null;
		}
		string streamUrl = null;
		List<MagEpgItem> epgItems = null;
		try
		{
			if (this.GetHost().IsNullOrEmpty())
			{
				MagToken magToken = await this.LoadTokenAsync(ct);
				if (magToken != null)
				{
					this.SetHost(magToken.token);
				}
				if (await this.LoadProfileAsync(ct) != null)
				{
					this.SetHost(null);
				}
			}
			if (this.GetHost().Any())
			{
				string text = url.Replace(StringResolver.Decode(1224088479), StringResolver.Decode(1224105858));
				streamUrl = await this.LoadStreamLinkAsync(urlType, text, streamId, ct);
				if (urlType != UrlTypeEnum.Vod)
				{
					epgItems = await this.LoadEpgAsync(categoryId, ct);
				}
			}
		}
		catch
		{
		}
		return streamUrl.IsNullOrEmpty() ? null : new PlayEntry(streamUrl, epgItems);
	}

	public async Task<PlaylistData> LoadPagedPlaylistAsync(string category, int season, CancellationToken ct)
	{
		if (!this.GetCookie().IsHttp() || category.IsNullOrEmpty())
		{
			return new PlaylistData(null, null, null, null, null, PortalType.Mac, null);
		}
		List<M3UEntry> entries = new List<M3UEntry>();
		try
		{
			if (this.GetHost().IsNullOrEmpty())
			{
				MagToken magToken = await this.LoadTokenAsync(ct);
				if (magToken != null)
				{
					this.SetHost(magToken.token);
				}
			}
			if (this.GetHost().Any() && await this.LoadProfileAsync(ct) == null)
			{
				entries = await this.LoadVodEntriesAsync(category, ct);
			}
		}
		catch
		{
		}
		return new PlaylistData(null, entries, null, null, null, PortalType.Mac, null);
	}

	public async Task<PlaylistData> LoadPlaylistWithCredentialsAsync(string host, string category, string url, int categoryKind, CancellationToken ct)
	{
		if (!this.GetCookie().IsHttp() || url.IsNullOrEmpty())
		{
			return new PlaylistData(null, null, null, null, null, PortalType.Mac, null);
		}
		List<M3UEntry> entries = new List<M3UEntry>();
		if (this.GetHost().IsNullOrEmpty())
		{
			MagToken magToken = await this.LoadTokenAsync(ct);
			if (magToken != null)
			{
				this.SetHost(magToken.token);
			}
		}
		if (this.GetHost().Any() && await this.LoadProfileAsync(ct) == null)
		{
			switch (categoryKind)
			{
			case 3:
				entries = await this.LoadSeriesByCategoryAsync(host, category.Replace(StringResolver.Decode(1224101910), StringResolver.Decode(1224104016)), category, ct);
				break;
			case 2:
				entries = await this.LoadSeriesEntriesAsync(category, url, ct);
				break;
			case 1:
				entries = await this.LoadSeriesEntriesAsync(StringResolver.Decode(1224082490), url, ct);
				break;
			}
		}
		return new PlaylistData(null, entries, null, null, null, PortalType.Mac, null);
	}

	public async Task<PlaylistData> LoadUserPlaylistAsync(string category, CancellationToken ct)
	{
		if (!this.GetCookie().IsHttp() || category.IsNullOrEmpty())
		{
			return new PlaylistData(null, null, null, null, null, PortalType.Mac, null);
		}
		List<M3UEntry> entries = new List<M3UEntry>();
		if (this.GetHost().IsNullOrEmpty())
		{
			MagToken magToken = await this.LoadTokenAsync(ct);
			if (magToken != null)
			{
				this.SetHost(magToken.token);
			}
		}
		if (this.GetHost().Any() && await this.LoadProfileAsync(ct) == null)
		{
			entries = await this.LoadLiveEntriesAsync(category, ct);
		}
		return new PlaylistData(null, entries, null, null, null, PortalType.Mac, null);
	}

	private bool IsValidProfile(MagResponse<MagProfile> profile)
	{
		bool flag = ((profile != null) ? profile.js : null) != null;
		if (flag)
		{
			bool value = profile.js.id.HasValue;
			if (!value)
			{
				value = (profile.js.status.HasValue && profile.js.status.Value == 0);
			}
			bool flag2 = value;
			if (flag2)
			{
				return true;
			}
		}
		return false;
	}

	private string EscapeValue(string value)
	{
		bool flag = value.IsNullOrEmpty();
		string result;
		if (flag)
		{
			result = StringResolver.Decode(1224109786) + this.model + StringResolver.Decode(1224109698) + this.portalVersion + StringResolver.Decode(1224109613);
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
						stringBuilder.Append(StringResolver.Decode(1224105858));
						break;
					case ':':
						stringBuilder.Append(StringResolver.Decode(1224104016));
						break;
					case ';':
						stringBuilder.Append(StringResolver.Decode(1224109492));
						break;
					case '+':
						stringBuilder.Append(StringResolver.Decode(1224109502));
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
				stringBuilder.Append(StringResolver.Decode(1224109786) + this.model + StringResolver.Decode(1224109698) + this.portalVersion + StringResolver.Decode(1224109613));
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
			return response.IsNullOrEmpty() ? default(T) : JsonSerializer.DeserializeObject<T>(response);
		}
		catch
		{
		}
		return default(T);
	}

	private async Task<string> SendRequestAsync(string url, string body, CancellationToken ct)
	{
		string response;
		try
		{
			using (HttpClientEx client = new HttpClientEx())
			{
				client.Timeout = 6000;
				client.UserAgent = this.GetAcceptHeader();
				client.Referer = this.GetOrigin();
				client.Accept = StringResolver.Decode(1224106843);
				client.AutomaticDecompression = (DecompressionMethods.GZip | DecompressionMethods.Deflate);
				client.HttpProxy = this.GetContentType();
				bool flag = this.GetHost().Any();
				if (flag)
				{
					client.PreAuthenticate = true;
					client.AddHeader(StringResolver.Decode(1224106797), StringResolver.Decode(1224106809) + this.GetHost());
				}
				client.AddHeader(StringResolver.Decode(1224106767), StringResolver.Decode(1224106780));
				client.AddHeader(StringResolver.Decode(1224106723), StringResolver.Decode(1224106750) + this.GetPassword() + StringResolver.Decode(1224106700));
				bool flag2 = this.GetBaseUrl().Any();
				if (flag2)
				{
					client.AddCookie(StringResolver.Decode(1224089380), this.GetBaseUrl().Replace(StringResolver.Decode(1224101910), StringResolver.Decode(1224104016)), this.cookieDomain);
					client.AddCookie(StringResolver.Decode(1224106719), StringResolver.Decode(1224106670), this.cookieDomain);
					client.AddCookie(StringResolver.Decode(1224106679), this.GetReferrer(), this.cookieDomain);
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

	private async Task<T> GetJsonAsync<T>(string url, CancellationToken ct)
	{
		T result = default(T);
		try
		{
			using (HttpClientEx client = new HttpClientEx())
			{
				client.Referer = this.GetOrigin();
				client.Accept = StringResolver.Decode(1224106843);
				client.AutomaticDecompression = (DecompressionMethods.GZip | DecompressionMethods.Deflate);
				client.HttpProxy = this.GetContentType();
				client.AddHeader(StringResolver.Decode(1224106767), StringResolver.Decode(1224106780));
				string response = await client.GetStringAsync(url, ct);
				result = (response.IsNullOrEmpty() ? default(T) : JsonSerializer.DeserializeObject<T>(response));
			}
		}
		catch
		{
		}
		return result;
	}

	private static IStreamPortal instance;
}
