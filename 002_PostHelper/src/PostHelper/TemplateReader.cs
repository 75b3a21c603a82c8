/*
 * Builds the HTML body of a post from a list of pictures, using text templates with ${name}
 * tokens. The four templates are static, so every instance shares them. The first instance built
 * with the four-argument constructor loads them once from the Templates folder, using built-in
 * defaults for missing files. GetBodyHtml sends each picture through the body template, numbers
 * the later ones, inserts the header, optionally adds an EXIF line from GetExifFromTemplate, and
 * ends with OldP and the footer.
 */
using ExifLib;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;

namespace PostHelper
{
  class TemplateReader
  {
    public bool ExifInclude { get; set; }
    public int nImgsMain { get; set; }
    public string Exifline { get; set; }
    public string OldP { get; set; }

    private static string _bodyTemplate;
    public string BodyTemplate { get { return TemplateReader._bodyTemplate; } set { TemplateReader._bodyTemplate = value; } }
    private static string _headerTemplate;
    public string HeaderTemplate { get { return TemplateReader._headerTemplate; } set { TemplateReader._headerTemplate = value; } }
    private static string _footerTemplate;
    public string FooterTemplate { get { return TemplateReader._footerTemplate; } set { TemplateReader._footerTemplate = value; } }
    private static string _numberTemplate;
    public string NumberTemplate { get { return TemplateReader._numberTemplate; } set { TemplateReader._numberTemplate = value; } }

    private static bool Isinitialized;

    /// <summary>
    /// Templates load only on the first such call across all instances, so later edits to the files
    /// are not picked up unless getTemplates runs again. The parameterless constructor loads
    /// nothing.
    /// </summary>
    public TemplateReader(string e_line, int nImg, bool isExif, string op)
    {
      OldP = op;
      nImgsMain = nImg;
      ExifInclude = isExif;
      Exifline = e_line;
      if (!Isinitialized)
      {
        getTemplates();
        Isinitialized = true;
      }
    }

    public TemplateReader()
    {

    }

    /// <summary>
    /// Each of body.txt, footer.txt, header.txt and number.txt is read whole if it exists;
    /// otherwise a default is used, whose tokens are ${img_url} for the body and ${img_number} for
    /// the number template.
    /// </summary>
    public void getTemplates()
    {
      // Default templates
      string sPath = System.Windows.Forms.Application.StartupPath + "\\Templates\\";

      if (System.IO.File.Exists(sPath + "body.txt"))
      {
        using (StreamReader sr = new StreamReader(sPath + "body.txt"))
          BodyTemplate = sr.ReadToEnd();
      }
      else
      {
        BodyTemplate = string.Empty;
        BodyTemplate += System.Environment.NewLine;
        BodyTemplate += "<img src=\"${img_url}\" style=\"border:thin solid black;\" alt=\"${img_url}\" title=\"${img_url}\">";
      }
      if (System.IO.File.Exists(sPath + "footer.txt"))
      {
        using (StreamReader sr = new StreamReader(sPath + "footer.txt"))
          FooterTemplate = sr.ReadToEnd();
      }
      else
      {
        FooterTemplate = string.Empty;
        FooterTemplate = "<lj-repost button=\"Утащить себе в ЖЖ\" /></br><lj-like /> ";
        FooterTemplate += System.Environment.NewLine;
        FooterTemplate += "</lj-cut>";
      }
      if (System.IO.File.Exists(sPath + "header.txt"))
      {
        using (StreamReader sr = new StreamReader(sPath + "header.txt"))
          HeaderTemplate = sr.ReadToEnd();
      }
      else
      {
        HeaderTemplate = string.Empty;
        HeaderTemplate += System.Environment.NewLine;
        HeaderTemplate += "<lj-cut text=\"Посмотреть ещё\">";
        HeaderTemplate += "<!--more-->";
        HeaderTemplate += System.Environment.NewLine;

      }
      if (System.IO.File.Exists(sPath + "number.txt"))
      {
        using (StreamReader sr = new StreamReader(sPath + "number.txt"))
          NumberTemplate = sr.ReadToEnd();
      }
      else
      {
        NumberTemplate = string.Empty;
        NumberTemplate += "${img_number}.";
      }
    }

    /// <summary>
    /// When nImg is 0 only the body template is used; otherwise the number template and a line
    /// break go before it and ${img_number} is filled. Either way, two line breaks are prefixed and
    /// ${img_alt} becomes empty.
    /// </summary>
    private string GetImageUrlFromTemplate(string url, int nImg = 0)
    {
      Dictionary<string, string> replacements = new Dictionary<string, string>();
      string bodyTemplate = this.BodyTemplate;
      replacements.Add("img_url", url);
      replacements.Add("img_alt", "");
      if (nImg != 0)
      {
        replacements.Add("img_number", nImg.ToString());
        bodyTemplate = NumberTemplate + "</br>" + BodyTemplate;
      }
      bodyTemplate = "</br>" + bodyTemplate;
      bodyTemplate = "</br>" + bodyTemplate;
      return TemplateReader.ReplaceTokens(bodyTemplate, replacements);
    }

    private string GetHeaderFromTemplate(int nImg)
    {
      Dictionary<string, string> replacements = new Dictionary<string, string>();
      replacements.Add("cut_nImg", nImg.ToString());
      return TemplateReader.ReplaceTokens(this.HeaderTemplate, replacements);
    }

    private string GetFooterFromTemplate()
    {
      Dictionary<string, string> replacements = new Dictionary<string, string>();
      return TemplateReader.ReplaceTokens(this.FooterTemplate, replacements);
    }

    /// <summary>
    /// Pictures with an index below nImgsMain are unnumbered, later ones are numbered from 1, and
    /// the header follows the last unnumbered picture with ${cut_nImg} set to how many remain. With
    /// 5 pictures and nImgsMain 2, pictures 0 and 1 come first, then a header with 3, then pictures
    /// numbered 1 to 3. With nImgsMain 0, or at least the picture count, no header appears.
    /// </summary>
    public string GetBodyHtml(List<PictureFile> ListPictures)
    {
      string link = "";
      for (int i = 0; i < ListPictures.Count; i++)
      {
        PictureFile file = ListPictures[i];
        if (i < this.nImgsMain)
          link = link + "</br>" + this.GetImageUrlFromTemplate(file.ImgUrl, 0);
        else
          link = link + "</br>" + this.GetImageUrlFromTemplate(file.ImgUrl, i - this.nImgsMain + 1);
        if (this.ExifInclude)
          link = link + System.Environment.NewLine + "<span style=\"font-size: xx-small;\">" + this.GetExifFromTemplate(this.Exifline, file.ImgExif) + "</span></br>";
        if (i + 1 == this.nImgsMain)
          link = link + this.GetHeaderFromTemplate(ListPictures.Count - (i + 1)) + "</br>";
      }
      return link + "</br>" + this.OldP + this.GetFooterFromTemplate() + "</br>" + "Generated with <a href=\"http://author-blog.example/posthelper/\" target=\"_blank\">PostHelper</a>";
    }

    /// <summary>
    /// Resolves $iif blocks first, then fills ${TagName} tokens with EXIF values keyed by their
    /// ExifTags names. It returns an empty string when the line ends up empty or exif is null.
    /// </summary>
    public string GetExifFromTemplate(string e_line, Exif exif)
    {
      Dictionary<string, string> replacements = new Dictionary<string, string>();
      if (exif != null)
      {
        foreach (KeyValuePair<ushort, string> tag in exif.Tags)
          replacements.Add(Enum.GetName(typeof (ExifTags), tag.Key), tag.Value);
      }
      Regex regex1 = new Regex("\\$iif{(?<all_args>(?:[^{}]|(?<open>{)|(?<-open>}))+(?(open)(?!)))}", RegexOptions.IgnoreCase);

      Regex regex3 = new Regex("\\$isempty{(?<arg>(?:[^{}]|(?<open>{)|(?<-open>}))+(?(open)(?!)))}", RegexOptions.IgnoreCase);
      Regex regex4 = new Regex("\\${(?<value>[\\w]*)}", RegexOptions.IgnoreCase);
      // For $iif{$isempty{${FNumber}},,f/${FNumber}}, the arguments split on commas into the
      // condition, an empty text and f/${FNumber}. If FNumber is among the tags, the block becomes
      // f/${FNumber}; otherwise it is removed. Branch text can't hold a comma, and a block without
      // $isempty is left as written.
      for (Match match1 = regex1.Match(e_line); match1.Success; match1 = match1.NextMatch())
      {
        string str1 = null;
        try
        {
          str1 = regex3.Match(match1.Value).Groups["arg"].Value;
        }
        catch (ArgumentException ex)
        {
        }
        if (!string.IsNullOrEmpty(str1))
        {
          string key = null;
          string[] strArray = match1.Groups[1].Value.Split(new char[1]
          {
            ','
          });
          try
          {
            key = regex4.Match(str1).Groups["value"].Value;
          }
          catch (ArgumentException ex)
          {
          }
          if (key != null && replacements.ContainsKey(key))
          {
            try
            {
              e_line = e_line.Replace(match1.Value, strArray[2]);
            }
            catch (ArgumentException ex)
            {
            }
          }
          else
          {
            try
            {
              e_line = e_line.Replace(match1.Value, strArray[1]);
            }
            catch (ArgumentException ex)
            {
            }
          }
        }
      }
      if (string.IsNullOrEmpty(e_line) || exif == null)
        return "";
      string str2 = TemplateReader.ReplaceTokens(e_line, replacements);
      // When the lens pattern matches, an extra quoted name is appended after the matched text.
      // Fixed replacements then rewrite some maker and model strings.
      string pattern = "XF100-400mmF4\\.5-5\\.6 R LM OIS WR( \\+ 1\\.4x)?";
      Regex regex5 = new Regex(pattern, RegexOptions.IgnoreCase);
      try
      {
        Match match2 = regex5.Match(str2);
        if (match2.Success)
          str2 = regex5.Replace(str2, match2.Value + " \"Big Bertha\"");
      }
      catch (ArgumentException ex)
      {
      }
      string str3 = str2.Replace("Canon Canon", "Canon").Replace("OLYMPUS", "Olympus").Replace("6.3 Di VC USD A011", "6.3 Di VC USD \"Big Bertha\"").Replace("LG-H815", "LG-G4").Replace("ONEPLUS A3003", "3");
      return str3.Replace("samsung", "Samsung");
    }

    // Maps "${value}" tokens in the template to entries in |replacements|.
    // Tokens with no corresponding key in |replacements| are replaced with "N/A".
    private static string ReplaceTokens(string template, Dictionary<string, string> replacements)
    {
      if (string.IsNullOrEmpty(template))
        return "";
      // Because [^}]+ needs at least one character, ${} stays as written.
      Regex regex = new Regex("\\${([^}]+)}");
      return regex.Replace(template, m =>
      {
        string key = m.Groups[1].Value;
        if (!replacements.ContainsKey(key))
          return "N/A";
        return replacements[key];
      });
    }
  }
}
