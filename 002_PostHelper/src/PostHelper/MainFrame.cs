/*
 * Logs in to Photobucket, saves the account's base album media list to a text file in a PB folder
 * beside the executable, and downloads every listed image into matching subfolders. The start
 * button runs the interactive login and token request on the UI thread, then disables itself and
 * starts UploadWorker. The worker reads the list back through GetList, downloads each entry and
 * records it in an output list. The completion handler logs any uncaught error and re-enables the
 * button. All messages reach the list box through WriteLog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using PhotobucketNet;
using QuateVik;

namespace PostHelper
{
  public partial class MainFrame : MetroFramework.Forms.MetroForm
  {


    static SettingsContainer MySettings = new SettingsContainer();

    public static bool isBusy;
    public EventArgs e;
    public ListBoxLog Logger;
    /// <summary>
    /// Shared by every MainFrame through the static Photobucket property, so the UserToken obtained
    /// at login is the one the download worker later uses to build paths.
    /// </summary>
    static Photobucket _photobucket = new Photobucket("YOUR_PHOTOBUCKET_API_KEY", "YOUR_PHOTOBUCKET_API_SECRET");

    public static Photobucket Photobucket 
    {
        get
        {
            return _photobucket;
        }
        set
        {
            _photobucket = value;
        }
    }

    public delegate void CancelHandler();
    public delegate void StatusUpdateHandler(object sender, ProgressEventArgs e);

    public event CancelHandler HNLR_Cancel;

    public MainFrame()
    {
      InitializeComponent();
      Logger = new ListBoxLog(listBoxRunLog);

      // The version comes from the entry assembly, but the build time comes from the calling
      // assembly; if that file is not on disk the title shows DateTime's default value.
      this.Text = this.Text + " Version: " + Assembly.GetEntryAssembly().GetName().Version + ",";
      this.Text = this.Text + " build: " + GetBuildDateTime(Assembly.GetCallingAssembly());
    }

    public void WriteLog(Level lev, string msg)
    {
      Logger.Log(lev, msg);
    }

    /// <summary>
    /// BackgroundWorker hands any exception thrown in UploadWorker_DoWork over in e.Error, so a
    /// missing list file ends up here as one log line. Before re-enabling the button it sleeps in
    /// 200 ms steps, pumping messages, while isBusy is true.
    /// </summary>
    private void UploadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (e.Error != null)
        WriteLog(Level.Error, e.Error.Message);
      while (isBusy)
      {
        System.Threading.Thread.Sleep(200);
        Application.DoEvents();
      }

      Btn_DoIt.Enabled = true;
    }

    /// <summary>
    /// Pack = 1 with sequential layout makes the struct exactly the 20 bytes of the COFF file
    /// header, so the bytes read from the file map onto it field by field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct _IMAGE_FILE_HEADER
    {
      public ushort Machine;
      public ushort NumberOfSections;
      public UInt32 TimeDateStamp;
      public UInt32 PointerToSymbolTable;
      public UInt32 NumberOfSymbols;
      public ushort SizeOfOptionalHeader;
      public ushort Characteristics;
    }

    /// <summary>
    /// The 4-byte value at 0x3C gives the offset of the PE signature, which is skipped, and the
    /// next 20 bytes are the COFF header. TimeDateStamp counts seconds since 1970-01-01 UTC, so
    /// 86400 gives 1970-01-02 00:00 before conversion to local time.
    /// </summary>
    private static DateTime GetBuildDateTime(Assembly assembly)
    {
      if (File.Exists(assembly.Location))
      {
        var buffer = new byte[Math.Max(Marshal.SizeOf(typeof(_IMAGE_FILE_HEADER)), 4)];
        using (var fileStream = new FileStream(assembly.Location, FileMode.Open, FileAccess.Read))
        {
          fileStream.Position = 0x3C;
          fileStream.Read(buffer, 0, 4);
          fileStream.Position = BitConverter.ToUInt32(buffer, 0); // COFF header offset
          fileStream.Read(buffer, 0, 4); // "PE\0\0"
          fileStream.Read(buffer, 0, buffer.Length);
        }
        var pinnedBuffer = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        try
        {
          var coffHeader = (_IMAGE_FILE_HEADER)Marshal.PtrToStructure(pinnedBuffer.AddrOfPinnedObject(), typeof(_IMAGE_FILE_HEADER));

          return TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1) + new TimeSpan(coffHeader.TimeDateStamp * TimeSpan.TicksPerSecond));
        }
        finally
        {
          pinnedBuffer.Free();
        }
      }
      return new DateTime();
    }

    public event StatusUpdateHandler OnUpdateStatus;
    public class ProgressEventArgs : EventArgs
    {
      public string Status { get; private set; }

      public ProgressEventArgs(string status)
      {
        Status = status;
      }
    }

    private void UpdateStatus(string status)
    {
      if (this.OnUpdateStatus == null) return;
      ProgressEventArgs args = new ProgressEventArgs(status);
      this.OnUpdateStatus(this, args);
    }

    private void UpdateStatus(object sender, ProgressEventArgs e)
    {
      WriteLog(Level.Info, e.Status);
    }

    /// <summary>
    /// Both calls block the UI thread. On a Photobucket network or API error the message is logged
    /// and the button stays enabled, so the worker starts only after login and token request both
    /// succeed.
    /// </summary>
    private void Btn_DoIt_Click(object sender, EventArgs e)
    {
      try
      {
        WriteLog(Level.Warning, "Please login!");
        Photobucket.LaunchUserLogin();
        WriteLog(Level.Info, "User Login Succeeded");
        Photobucket.RequestUserToken();
        WriteLog(Level.Info, "Request User Succeeded");
        Application.DoEvents();
      }
      catch (PhotobucketWebException)
      {
        WriteLog(Level.Error, "Network problems");
        return;
      }
      catch (PhotobucketApiException ex)
      {
        WriteLog(Level.Error, "Error Code: " + ex.ErrorCode + ": " + ex.ResponseMessage);
        return;
      }

      Btn_DoIt.Enabled = false;
      UploadWorker.RunWorkerAsync();
    }

    /// <summary>
    /// With checkBox1 ticked, the album query is skipped and the list file from an earlier run is
    /// reused. If that file is absent, GetList throws and the error reaches the completion handler.
    /// </summary>
    private void UploadWorker_DoWork(object sender, DoWorkEventArgs e)
    {
      string localFolder = Path.GetDirectoryName(Application.ExecutablePath) + @"\PB";
      Directory.CreateDirectory(localFolder);

      if (!checkBox1.Checked)
      {
        WriteLog(Level.Info, "Get Image List");
        Application.DoEvents();
        var _mylist = Photobucket.BaseAlbum.MediaList;
        WriteLog(Level.Info, "Save Imagelist");
        Application.DoEvents();

        using (StreamWriter outputFile = new StreamWriter(localFolder + @"\Photobucket_Fuck.txt", false))
        {
          foreach (var item in _mylist)
          {
            outputFile.WriteLine(String.Format("{0};{1};{2}", item.Name, item.Url, item.BrowserUrl));
          }
        }
      }
      List<PBItems> mylist = GetList(localFolder + @"\Photobucket_Fuck.txt");

      using (WebClient webClient = new WebClient())
      {
        using (StreamWriter outputFile = new StreamWriter(localFolder + @"\Photobucket_Fuck_out.txt", false))
        {
          foreach (PBItems item in mylist)
          {

            string sPath = Regex.Replace(item.url, "http(s)?://[\\w]*.photobucket.com/albums/[\\w]*/" + Photobucket.UserToken.Username, "").Replace(item.name, "");
            Directory.CreateDirectory(localFolder + sPath);
            try
            {
              // Files already on disk are listed but not fetched again, so a rerun resumes. A
              // failure on one item is logged and the loop moves on.
              if (File.Exists(localFolder + sPath + item.name))
              {
                WriteLog(Level.Info, String.Format("{0} already exist, skiped", item.name));
                outputFile.WriteLine(String.Format("{0},{1},{2}", sPath, item.url, item.name));
                outputFile.Flush();
              }
              else
              {
                webClient.DownloadFile(item.url + @"~original", localFolder + sPath + item.name);
                outputFile.WriteLine(String.Format("{0},{1},{2}", sPath, item.url, item.name));
                outputFile.Flush();
                WriteLog(Level.Info, item.name + " Downloded");
              }
            }
            catch (Exception ex)
            {
              WriteLog(Level.Error, item.name + " Failed: " + ex.Message);
            }

          }
        }
      }
    }

    private class PBItems
    {
      public string name { get; set; }
      public string url { get; set; }
      public string weburl { get; set; }
    }
    /// <summary>
    /// Each line must be name;url;browser URL, as UploadWorker_DoWork writes it. A line with fewer
    /// than three fields makes the indexing throw, and extra fields are ignored.
    /// </summary>
    private static List<PBItems> GetList(string path)
    {
      List<PBItems> mylist = new List<PBItems>();

      string testdata = "";
      using (StreamReader testFile = new StreamReader(path))
      {
        while ((testdata = testFile.ReadLine()) != null)
        {
          char[] charSeparators = new char[] { ';' };
          var mystr = testdata.Split(charSeparators);
          PBItems item = new PBItems();
          item.name = mystr[0];
          item.url = mystr[1];
          item.weburl = mystr[2];

          mylist.Add(item);


        }
        testFile.Close();
      }
      return mylist;
    }

    private void btnDonate_Click(object sender, EventArgs e)
    {
      Process.Start("https://www.paypal.me/examplemaker/5");
    }

    private void metroButton1_Click(object sender, EventArgs e)
    {
      Photobucket.LaunchUserLogout();
    }
  }
}
