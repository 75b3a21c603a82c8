/*
 * Collects recent blog posts from a blog page or from an RSS/Atom feed and renders up to
 * NumberOfPosts of them as an HTML table of linked thumbnails and titles, exposed through HTML.
 * The constructor downloads and parses at once, so HTML is ready when it returns, or stays null if
 * loading failed. Page parsing scans lines with a small state machine, while feed parsing reads
 * each item directly. Both fill the Posts list that GenerateHTML reads.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Syndication;
using System.Text;
using System.Xml;
using System.Net;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO;

namespace PostHelper
{
  class OldPosts
  {
    public struct Post
    {
      public string title;
      public string link;
      public string imgurl;
    }

    private List<Post> Posts = new List<Post>();

    private string _html;

    public string HTML
    {
      get { return _html; }
      private set { _html = value; }
    }

    private string PageHTML { get; set; }

    public int NumberOfPosts { get; set; }

    private SyndicationFeed Feed { get; set; }

    public const string PostBegin = @"<div id=""(.)*"" class=""post-asset asset";
    public const string TitleLink = @"<h2 class=""asset-name page-header2""><a href";
    public const string imgPart = @"<div class=""asset-body""><div class=""user-icon""><img src=""(.)*/><br /></div>";

    /// <summary>
    /// A negative count becomes 0, which yields a table with empty rows. Page download errors are
    /// swallowed silently, while feed errors are shown in a message box.
    /// </summary>
    public OldPosts(string url, bool rss = false, int numPosts = 5)
    {
      if (numPosts < 0) numPosts = 0;
      NumberOfPosts = numPosts;

      if (rss == false)
      {
        WebClient myclient = new WebClient();
        myclient.Encoding = Encoding.GetEncoding("UTF-8");
        try
        {
          PageHTML = myclient.DownloadString(url);
          ParseHTML();
        }
        catch { }
        finally { myclient.Dispose(); }
      }
      else
      {
        if (getRSS(url))
        {
          ParseRSS();
          HTML = GenerateHTML(NumberOfPosts);
        }
        else
        {
          return;
        }
      }

    }

    /// <summary>
    /// Returns false after showing the exception text if the URL can't be read or isn't a feed
    /// SyndicationFeed can load; on success, Feed holds the loaded items.
    /// </summary>
    private bool getRSS(string url)
    {
      XmlReader reader = null;
      try
      {
        
        reader = XmlReader.Create(url);
        Feed = SyndicationFeed.Load(reader);
        reader.Close();
      }
      catch(Exception exc)
      {
        MessageBox.Show(exc.Message);
        return false;
      }
      finally
      {
        if (reader != null)
          reader.Close();
      }

      return true;
    }

    private void ParseRSS()
    {
      foreach (var item in Feed.Items)
      {
        Post post = new Post();
        post.title = item.Title.Text;
        post.link = item.Id;
        post.imgurl = item.Summary == null ? "" : GetImgLink(item.Summary.Text);
        Posts.Add(post);
      }
    }

    /// <summary>
    /// lookFor holds the line expected next: 0 for a post start, 1 for the title line, 2 for the
    /// image line. A post is stored only after all three have matched in that order, and the lines
    /// in between are ignored.
    /// </summary>
    private void ParseHTML()
    {
      using (StringReader sr = new StringReader(PageHTML))
      {
        string line;

        bool IsMatch = false;
        string pattern = "";

        bool noChanged = true;

        int lookFor = 0;

        Post curPost = default(Post);

        while ((line = sr.ReadLine()) != null)
        {
          if (lookFor == 0)
          {
            pattern = OldPosts.PostBegin;
          }
          else if (lookFor == 1)
          {
            pattern = OldPosts.TitleLink;
          }
          else if (lookFor == 2)
          {
            pattern = OldPosts.imgPart;
          }

          // Runs on the line after a post is stored, so fields of the previous post don't carry
          // over.
          if (noChanged == false)
          {
            curPost = new Post();
            noChanged = true;
          }

          try
          {
            IsMatch = Regex.IsMatch(line, pattern);
          }
          catch (ArgumentException )
          {
            
          }
          if (IsMatch)
          {
            switch (lookFor)
            {
              case 0:
                {
                  lookFor = 1;
                  break;
                }
              case 1:
                {
                  curPost.title = GetTitle(line);
                  curPost.link = GetLink(line);
                  lookFor = 2;
                  break;
                }
              case 2:
                {
                  curPost.imgurl = GetImgLink(line);

                  Posts.Add(curPost);
                  noChanged = false;
                  lookFor = 0;
                  break;
                }
            }//switch
          }//if
        }//while
      }//using
      HTML = GenerateHTML(NumberOfPosts);
    }

    /// <summary>
    /// Row one holds a 192x128 linked image per post, and row two holds the matching linked titles,
    /// so column i pairs the image and title of Posts[i]. There are at most nPosts columns, and
    /// never more than Posts.Count.
    /// </summary>
    private string GenerateHTML(int nPosts)
    {
      string htmlPosts = "<hr>";
      htmlPosts += @"Хроника блога, которая тоже может быть интересна:<br>" + Environment.NewLine +
        "<table align=\"center\" width=\"990\"><tbody>" + Environment.NewLine + "<tr>" + Environment.NewLine;
      string title = "";
      for (int i = 0; i < nPosts && i < Posts.Count; i++)
      {
        htmlPosts += "<td style=\"text-align: center;\"><br><a href=\"" + Posts[i].link + "\"><img alt=\"\" "
          + "src=\"" + Posts[i].imgurl + "\" target=\"_blank\" align=\"left\" hspace=\"2\" width=\"192\" height=\"128\"></a></td>" + Environment.NewLine;
        title += "<td style=\"text-align: center;\"><a href=\"" + Posts[i].link + "\" target=\"_blank\">" + Posts[i].title + "</a></td>" + Environment.NewLine;
      }
      htmlPosts += "</tr>" + Environment.NewLine + "<tr>" + Environment.NewLine;
      htmlPosts += title + Environment.NewLine;
      htmlPosts += "</tr>" + Environment.NewLine + "</tbody></table><br>" + Environment.NewLine;
      return htmlPosts;
    }



    private string GetTitle(string line)
    {
      string title = "";

      try
      {
        // A failed match yields an empty group value, so this and the other extractors return an
        // empty string when nothing is found.
        title = Regex.Match(line, @"class=""subj-link"" >([\d\w\s./(/),;:?!""\s-–]*)</a></h2>").Groups[1].Value;
      }
      catch (ArgumentException)
      {

      }

      return title;

    }

    private string GetLink(string line)
    {
      string link = "";
      try
      {
        link = Regex.Match(line, @"<a\s+(?:[^>]*?\s+)?href=""([^""]*)""").Groups[1].Value;
      }
      catch (ArgumentException)
      {

      }
      return link;
    }

    private string GetImgLink(string line)
    {
      string imglink = "";
      try
      {
        // This takes the first img src in single or double quotes, ignoring case.
        imglink = Regex.Match(line, @"<img.+?src=[""'](.+?)[""'].*?>", RegexOptions.IgnoreCase).Groups[1].Value;
      }
      catch (ArgumentException)
      {

      }
      return imglink;
    }
  }
}
