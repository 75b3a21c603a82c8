/*
 * Wraps a photo-hosting Atom API: it gets an OAuth access token, loads a service document whose
 * album list URL drives album reads and album creation, pages through album and photo feeds by
 * following each "next" link, and uploads a local file as a raw POST body with progress events.
 * Each feed, album and upload request carries an "OAuth <token>" Authorization header, so
 * AccessToken must be set first, by a constructor or Authorize. ServiceDoc must also be loaded
 * before album calls, by the two-argument constructor or CreateYaServiceDoc. Albums are linked
 * into a parent/child tree, and only top-level albums stay in AlbumCollection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Windows.Forms;
using System.Xml;
using MyFotkiAPI;
using PhotobucketNet;

namespace YandexFotkiAPI
{
	public class YandexAPI
	{
		#region Constants

		public const string BASE_URL = "http://api-fotki.yandex.ru/";
		/// <summary>
		/// The authorization and token endpoints, client credentials and redirect address are
		/// passed unchanged to the OAuth2 helper in Authorize.
		/// </summary>
		public const string AUTH_URL = "https://oauth.yandex.ru/authorize";
		public const string TOKEN_URL = "https://oauth.yandex.ru/token";
		public const string CLIENT_ID = "YOUR_CLIENT_ID";
		public const string SECRET_KEY = "YOUR_CLIENT_SECRET";
		public const string REDIRECT_URL = "http://redirect.example/blog";

		#endregion

		public YaAlbumCollection AlbumCollection { get; private set; }

		#region Methods

		/// <summary>
		/// The album feed is read page by page; each page's rel="next" href becomes the next URL,
		/// and the loop stops on the first page without one. A null ServiceDoc makes this throw
		/// NullReferenceException before any request is sent.
		/// </summary>
		public void CreateAlbumCollection()
		{
			string nextUrl = "";
			List<YaAlbum> Albums = new List<YaAlbum>();

			XmlDocument doc = new XmlDocument();
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
			nsmgr.AddNamespace("rt", "http://www.w3.org/2005/Atom");
			nsmgr.AddNamespace("app", "http://www.w3.org/2007/app");
			nsmgr.AddNamespace("f", "yandex:fotki");

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add("Authorization", "OAuth " + AccessToken);

			// Only the first page asks for 30 entries; later pages use the server's next href as
			// given.
			nextUrl = ServiceDoc.AlbumListURL + "?limit=30";
			while (!string.IsNullOrEmpty(nextUrl))
			{
				YaRequest request = new YaRequest();
				request.GET(nextUrl, null, false, headers);
				doc.LoadXml(request.RespMessage.ResponseString);
				XmlElement root = doc.DocumentElement;
				// The feed's elements are in the Atom namespace, so the XPath must use the rt
				// prefix mapped to it; "//" searches the whole document.
				XmlNode nextNode = root.SelectSingleNode("//rt:link[@rel='next']/@href", nsmgr);
				XmlNode entryNode = root.SelectSingleNode("//rt:entry", nsmgr);

				while (entryNode != null)
				{
					// YaAlbum is built from the entry's inner XML, that is, its children without
					// the entry wrapper.
					Albums.Add(new YaAlbum(entryNode.InnerXml));
					entryNode = entryNode.NextSibling;
				}

				if (nextNode != null) nextUrl = nextNode.Value;
				else nextUrl = null;

			}

			this.CreateAlbumsStructure(Albums);

		}

		/// <summary>
		/// The first pass links each album to the album whose LinkAlbum equals its ParentAlbumLink.
		/// The second pass drops every album that has a parent. For example, with A at the root, B
		/// under A and C under B, A gets ChildAlbums [B] and B gets [C], and the list ends as [A].
		/// </summary>
		private void CreateAlbumsStructure(List<YaAlbum> Alb_List)
		{

			foreach (var al in Alb_List)
			{
				var parAv = Alb_List.Find(x => x.LinkAlbum == al.ParentAlbumLink);
				if (parAv != null)
				{
					al.ParentAlbum = parAv;
					parAv.ChildAlbums.Add(al);
				}
			}

			// Enumerable.Reverse buffers the list when enumeration starts, so Remove inside the
			// loop does not break the iteration.
			var al1 = Enumerable.Reverse(Alb_List);
			foreach (var al in al1)
			{
				if (al.ParentAlbum != null)
				{
					Alb_List.Remove(al);
				}
			}

			// AlbumCollection is replaced as a whole, never merged with an earlier load.
			this.AlbumCollection = new YaAlbumCollection();
			this.AlbumCollection.Albums = Alb_List;
		}

		public YaAlbum CreateYaAlbum(string albName)
		{
			// Null strings escape and concatenate as empty, so this album gets an empty summary
			// element and no parent.
			return CreateYaAlbum(albName, null, null);
		}

		/// <summary>
		/// The Atom entry is POSTed to the album list URL, and the created album is parsed from the
		/// response body. The parent link is added only when albParent is non-empty.
		/// </summary>
		public YaAlbum CreateYaAlbum(string albName, string albParent, string summary)
		{

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add("Authorization", "OAuth " + AccessToken);

			// albParent is the parent album's link (its LinkAlbum); the text is escaped for XML.
			string data =
				@"<entry xmlns=""http://www.w3.org/2005/Atom"" xmlns:f=""yandex:fotki"">
                             <title>" + SecurityElement.Escape(albName) + "</title>" +
				"<summary>" + SecurityElement.Escape(summary) + "</summary>" +
				(string.IsNullOrEmpty(albParent) ? "" : "<link href=\"" + SecurityElement.Escape(albParent) + "\" rel=\"album\"/>") + "</entry>";

			YaRequest request = new YaRequest();
			request.POST(ServiceDoc.AlbumListURL, data, null, headers);
			return new YaAlbum(request.RespMessage.ResponseString);
		}

		/// <summary>
		/// AlbumCollection is null until CreateAlbumCollection has run.
		/// </summary>
		public YaAlbum GetAlbum(string name) { return AlbumCollection.GetAlbum(name); }

		#endregion

		#region Auth

		#region Fields
		/// <summary>
		/// The two-argument constructor sets both ServiceDoc and ServiceDocument.
		/// CreateYaServiceDoc updates only ServiceDoc, which is the one the album methods and
		/// GetYaServiceDocument read.
		/// </summary>
		public YaServiceDocument ServiceDoc { get; private set; }
		public string AccessToken { get; set; }
		public YaServiceDocument ServiceDocument { get; private set; }
		#endregion

		#region Methods
		/// <summary>
		/// Runs the OAuth2 authorization-code flow in "popup" display mode. If no code comes back,
		/// YandexFotkiApiException is thrown and AccessToken is left unchanged.
		/// </summary>
		public void Authorize()
		{
			AOAuthNET.OAuth2 aoAuth = new AOAuthNET.OAuth2(CLIENT_ID, SECRET_KEY, AUTH_URL, TOKEN_URL, REDIRECT_URL, "popup");
			aoAuth.GetAuthCode();
			AOAuthNET.OAuth2Token token = null;
			if (!string.IsNullOrEmpty(aoAuth.Code))
			{
				token = aoAuth.GetAccessToken(AOAuthNET.OAuth2.AccessTokenType.OAuth2Token);
				AccessToken = token.access_token;
				return;
			}
			throw new YandexFotkiApiException("Error: Could not get Access Token from Server.");
		}
		/// <summary>
		/// Only checks that a token is present, not that the server still accepts it.
		/// </summary>
		public bool isAuthorized()
		{
			return !string.IsNullOrEmpty(AccessToken);
		}

		public YandexAPI(string Token, YaServiceDocument serviceDocument)
		{
			AccessToken = Token;
			ServiceDoc = ServiceDocument = serviceDocument;
		}

		public YandexAPI(string token)
		{
			AccessToken = token;
		}

		public YandexAPI()
		{

		}
		#endregion

		#region Methods

		public YaServiceDocument GetYaServiceDocument()
		{
			return ServiceDoc;
		}

		public void CreateYaServiceDoc()
		{
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add("Authorization", "OAuth " + AccessToken);

			YaRequest request = new YaRequest();
			// The service document is fetched from a fixed URL rather than one built from
			// BASE_URL.
			request.GET("http://api-fotki.yandex.ru/api/me/", null, true, headers);
			ServiceDoc = new YaServiceDocument(request.RespMessage.ResponseString, true);
		}
		#endregion
		#endregion

		#region Yandex Phonecams

		public YaPhotoCollection PhotoCollection { get; private set; }

		/// <summary>
		/// Reads all photos of an album page by page.
		/// </summary>
		/// <param name="AlbumLink"></param>
		public void CreatePhotoCollection(string AlbumLink)
		{
			List<YaPhoto> photos = new List<YaPhoto>();
			XmlDocument doc = new XmlDocument();
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
			nsmgr.AddNamespace("rt", "http://www.w3.org/2005/Atom");
			nsmgr.AddNamespace("app", "http://www.w3.org/2007/app");
			nsmgr.AddNamespace("f", "yandex:fotki");

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers.Add("Authorization", "OAuth " + AccessToken);

			// The limit applies to the first page only; the server's next links are then followed
			// as they stand, as in CreateAlbumCollection.
			AlbumLink += "?limit=30";
			while (!string.IsNullOrEmpty(AlbumLink))
			{
				YaRequest request = new YaRequest();
				request.GET(AlbumLink, null, false, headers);
				doc.LoadXml(request.RespMessage.ResponseString);
				XmlElement root = doc.DocumentElement;
				XmlNode nextNode = root.SelectSingleNode("//rt:link[@rel='next']/@href", nsmgr);
				XmlNode entryNode = root.SelectSingleNode("//rt:entry", nsmgr);

				while (entryNode != null)
				{
					photos.Add(new YaPhoto(entryNode.InnerXml));
					entryNode = entryNode.NextSibling;
				}

				if (nextNode != null)
					AlbumLink = nextNode.Value;
				else
					AlbumLink = null;
			}
			PhotoCollection = new YaPhotoCollection { Photos = photos };
		}

		#region Phone Upload
		public delegate void UploadPhotoProgressHandler(object sender, UploadPhotoProgressEventArgs eventArgs);

		/// <summary>
		/// Raised on the uploading thread, once before any bytes are written and once after each
		/// chunk.
		/// </summary>
		public event UploadPhotoProgressHandler OnUploadMediaProgress;

		/// <summary>
		/// Reads the whole file into memory and POSTs it as image/jpeg to the album's photo
		/// collection URL. The photo is sent as the raw body, not as multipart form data.
		/// </summary>
		public YaPhoto UploadPhotoToAlbum(YaPhoto mediaItem, YaAlbum album)
		{
			string boundary = "YANDEX_MIME_" + DateTime.Now.ToString("yyyyMMddhhmmss");

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(album.LinkPhotoCollection);

			request.UserAgent = "Mozilla/4.0 Yandex.Net API (compatible; MSIE 6.0; Windows NT 5.1)";
			request.Method = "POST";
			request.KeepAlive = true;
			request.ContentType = "image/jpeg";
			request.Expect = "";
			request.Headers.Add("Authorization", "OAuth " + AccessToken);

			FileStream fs =
				new FileStream(mediaItem.LocalPath, FileMode.Open, FileAccess.Read);

			byte[] byteArray = new byte[fs.Length];
			fs.Read(byteArray, 0, byteArray.Length);
			fs.Close();

			byte[] img = byteArray;

			// HttpWebRequest needs ContentLength set before GetRequestStream is called.
			request.ContentLength = img.Length;
			Stream ios = request.GetRequestStream();
			// A chunk is about 1% of the file but at least 2048 bytes. For example, a 500,000-byte
			// file goes in 100 chunks of 5,000 bytes. A 100,000-byte file uses 2048-byte chunks:
			// 48 full ones and a final one of 1,696 bytes.
			int chunkSize = Math.Max(img.Length / 100, 2048);
			int progress = 0;
			if (OnUploadMediaProgress != null)
				OnUploadMediaProgress(this, new UploadPhotoProgressEventArgs(0, img.Length, 0));
			for (int offset = 0; offset < img.Length; offset += chunkSize)
			{
				int chunk = Math.Min(chunkSize, img.Length - offset);
				progress += chunk;
				ios.Write(img, offset, chunk);
				if (OnUploadMediaProgress != null)
					OnUploadMediaProgress(this, new UploadPhotoProgressEventArgs(progress, img.Length, chunk));
			}

			ios.Close();

			try
			{
				HttpWebResponse response = (HttpWebResponse)request.GetResponse();
				ResponseMessage resp = new ResponseMessage(response.GetResponseStream());

				// The same mediaItem is filled from the server's response and returned, not a new
				// object.
				mediaItem.CreatePhotoFromResponse(resp.ResponseString);

				return mediaItem;
			}
			catch (WebException wEx)
			{
				// The body of the server's error response becomes the exception message; without a
				// response the network error itself is passed on.
				if (wEx.Response == null)
					throw new YandexFotkiWebException(wEx);
				ResponseMessage resp = new ResponseMessage(wEx.Response.GetResponseStream());
				throw new YandexFotkiWebException(resp.ResponseString);
			}
		}

		#endregion
		#endregion
	}

	/// <summary>
	/// Raised for HTTP failures; the WebException constructor keeps the original exception as the
	/// inner exception.
	/// </summary>
	public class YandexFotkiWebException : YandexFotkiException
	{
		public YandexFotkiWebException(WebException webEx) : base(webEx.Message, webEx) { }
		public YandexFotkiWebException(string message) : base(message) { }
		public YandexFotkiWebException(ErrorCode code, string message) : base(code, message) { }
	}

	/// <summary>
	/// Raised for API-level failures, such as Authorize obtaining no authorization code.
	/// </summary>
	public class YandexFotkiApiException : YandexFotkiException
	{
		public YandexFotkiApiException(Exception apiEx) : base(apiEx.Message, apiEx) { }
		public YandexFotkiApiException(string message) : base(message) { }
		public YandexFotkiApiException(ErrorCode code, string message) : base(code, message) { }
	}
}
