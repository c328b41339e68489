using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using LANDETRO.FM.ML.WSAPI.Base;
using LANDETRO.Common.Logging;
using Microsoft.Win32;

namespace LANDETRO.FM.ML.WSAPI.Notifications
{
  public class NotificationEngine : IEmailNotifications
  {
    private const string FMREGISTRYKEY = "Software\\LANDETRO Fax & Voice\\DorneNix\\";
    private const string NOTIFICATIONSDROP = "out\\administration";
	
    //LOGGER
    protected static ILogger _log = LogManager.GetLogger("WSAPI_NOTIFICATIONS");

    protected bool m_init = false;
    protected string m_installfolder = string.Empty;
    ResourceManager m_resourcemangaer;


    public bool SendWarningNotificationFaxTILExpiring(DBReceivedFax fax, int DeletedAfterXDays)
    {
      if (!m_init && !Init())
      {
        _log.Error("Could not Initialize Notifications engine");
        return false;
      }

      try
      {
        // The body is written to the temp folder first and then moved into the drop folder, so
        // whatever reads that folder never sees a half-written file. Reusing the fax ID as the
        // name means a second notice for the same fax fails the move while an earlier file is
        // still there, and it also fails to create the file if a temp file of that name is left
        // over.
        string pathTmp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), fax.ID.ToString() + ".bdy");
        using(TextWriter writer = File.CreateText(pathTmp))
        {
          string body = m_resourcemangaer.GetString("FaxTILExpiringWarning");
          // Only the first recipient is named. An empty Recipients array throws here, and the
          // catch then turns that into a false return.
          body = body.Replace("<user>",  fax.Recipients[0]);
          body = body.Replace("<date>", fax.ReceivedTime.ToShortDateString() + " " + fax.ReceivedTime.ToShortTimeString());
          body = body.Replace("<days>", DeletedAfterXDays.ToString());

          writer.WriteLine(body);
          writer.WriteLine("<none>");
          writer.WriteLine("0");
          string subject = m_resourcemangaer.GetString("FaxTILExpiringWarningSubject");
          writer.WriteLine(subject);
        }

        string path = System.IO.Path.Combine(m_installfolder, NOTIFICATIONSDROP, fax.ID.ToString() + ".bdy");
        File.Move(pathTmp, path);

        _log.Info("Fax expiring notification warning submitted");
      }
      catch(Exception ex)
      {
        _log.ErrorFormat("Failed creating warning notification body, exception {0}", ex.Message);
        return false;
      }

      return true;
    }

    public bool SendWarningNotificationFaxTILExpiring(DBReceivedFax[] faxes, int moveAwayDays)
    {
      if (!m_init && !Init())
      {
        _log.Error("Could not Initialize Notifications engine");
        return false;
      }

      if (faxes == null || faxes.Length <= 0)
      {
        _log.Warn("Nothing to send");
        return false;
      }

      try
      {
        // Batch notices use a new GUID as the file name, so batches never collide with each other
        // or with the ID-named single notices.
        string fileName = Guid.NewGuid().ToString() + ".bdy";

        string pathTmp = Path.Combine(Path.GetTempPath(), fileName);
        using (TextWriter writer = File.CreateText(pathTmp))
        {
          string body = m_resourcemangaer.GetString("FaxTILExpiringWarningEx");
          body = body.Replace("\\u000a", "\n");
          body = body.Replace("<days>", moveAwayDays.ToString());
          writer.Write(body);

          foreach (DBReceivedFax fax in faxes)
          {
            writer.Write(fax.Recipients[0]);
            writer.Write(", ");
            writer.Write(fax.ReceivedTime.ToShortDateString());
            writer.Write(" ");
            writer.Write(fax.ReceivedTime.ToShortTimeString());
            // Each fax line ends in a bare "\n", the same break used in the template. For a fax
            // received on 5 March at 14:30, the line reads "user, 05/03/.. 14:30", with date and
            // time in the current culture's short formats.
            writer.Write("\n");
          }
          writer.WriteLine("");
          writer.WriteLine("<none>");
          writer.WriteLine("0");
          string subject = m_resourcemangaer.GetString("FaxTILExpiringWarningSubject");
          writer.WriteLine(subject);
        }

        string path = Path.Combine(m_installfolder, NOTIFICATIONSDROP, fileName);
        File.Move(pathTmp, path);

        _log.Info("Fax expiring notification warning submitted");
      }
      catch (Exception ex)
      {
        _log.ErrorFormat("Failed creating warning notification body, exception {0}", ex.Message);
        return false;
      }

      return true;
    }

    public bool SendFaxDeletedNotification(DBReceivedFax fax)
    {
      if (!m_init && !Init())
      {
        _log.Error("Could not Initialize Notifications engine");
        return false;
      }

      try
      {
        string pathTmp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), fax.ID.ToString() + ".bdy");
        using (TextWriter writer = File.CreateText(pathTmp))
        {
          string body = m_resourcemangaer.GetString("FaxDeletedMessageBody");
          body = body.Replace("<user>", fax.Recipients[0]);
          body = body.Replace("<date>", fax.ReceivedTime.ToShortDateString() + " " + fax.ReceivedTime.ToShortTimeString());
          body = body.Replace("<path>", fax.ImageFileName);

          writer.WriteLine(body);
          writer.WriteLine("<none>");
          writer.WriteLine("0");
          string subject = m_resourcemangaer.GetString("FaxDeletedMessageSubject");
          writer.WriteLine(subject);
        }

        string path = System.IO.Path.Combine(m_installfolder, NOTIFICATIONSDROP, fax.ID.ToString() + ".bdy");
        File.Move(pathTmp, path);

        _log.Info("Fax deleted notification submitted");
      }
      catch (Exception ex)
      {
        _log.ErrorFormat("Failed creating deleted notification body, exception {0}", ex.Message);
        return false;
      }

      return true;
    }

    public bool SendFaxDeletedNotification(DBReceivedFax[] faxes, string retentionPath, int moveAwayDays)
    {
      if (!m_init && !Init())
      {
        _log.Error("Could not Initialize Notifications engine");
        return false;
      }

      if (faxes == null || faxes.Length <= 0)
      {
        _log.Warn("Nothing to send");
        return false;
      }

      try
      {
        string fileName = Guid.NewGuid().ToString() + ".bdy";

        string pathTmp = Path.Combine(Path.GetTempPath(), fileName);
        using (TextWriter writer = File.CreateText(pathTmp))
        {
          string body = m_resourcemangaer.GetString("FaxDeletedMessageBodyEx");
          body = body.Replace("\\u000a", "\n");
          // GetFullPath makes a relative retention path absolute against the process's current
          // directory. A null or malformed path throws, and the method returns false.
          body = body.Replace("<directory>", Path.GetFullPath(retentionPath));
          body = body.Replace("<days>", moveAwayDays.ToString());
          writer.Write(body);

          foreach (DBReceivedFax fax in faxes)
          {
            writer.Write(fax.Recipients[0]);
            writer.Write(", ");
            writer.Write(fax.ReceivedTime.ToShortDateString());
            writer.Write(" ");
            writer.Write(fax.ReceivedTime.ToShortTimeString());
            writer.Write(", ");
            // Only the file name is listed for each fax, because the body already gives the folder
            // through <directory>.
            writer.Write(Path.GetFileName(fax.ImageFileName));
            writer.Write("\n");
          }
          writer.WriteLine("");
          writer.WriteLine("<none>");
          writer.WriteLine("0");
          string subject = m_resourcemangaer.GetString("FaxDeletedMessageSubject");
          writer.WriteLine(subject);
        }

        string path = Path.Combine(m_installfolder, NOTIFICATIONSDROP, fileName);
        File.Move(pathTmp, path);

        _log.Info("Fax deleted notification submitted");
      }
      catch (Exception ex)
      {
        _log.ErrorFormat("Failed creating deleted notification body, exception {0}", ex.Message);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Init marks the engine as ready only if the install folder was found and the resources
    /// loaded. Each Send method calls it again while m_init is false, so a failed start is retried
    /// on the next call.
    /// </summary>
    public bool Init()
    {
      m_init = true;
      m_installfolder = getFMInstallFolder();
      if(m_installfolder == string.Empty)
      {
        m_init = false;
      }

      //Initialize the resources manager
      try
      {
        m_resourcemangaer = new ResourceManager("LANDETRO.FM.ML.WSAPI.Notifications.templates", typeof(NotificationEngine).Assembly);
        // One template is read here so that a missing resource set shows up now, during Init,
        // rather than inside a Send call.
        string text = m_resourcemangaer.GetString("FaxTILExpiringWarning");
      }
      catch (Exception ex)
      {
        _log.ErrorFormat("Failed loading Notifications Resource Manager, exception {0}", ex.Message);
        m_init = false;
      }
      return m_init;
    }


      protected string getFMInstallFolder()
      {
          // Retrieve FM installation folder from the registry
          using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
          {
              using (RegistryKey key = localKey.OpenSubKey(FMREGISTRYKEY))
              {
                  //check for the key existing
                  if (key == null)
                  {
                      _log.ErrorFormat("Config {0} Key not found", FMREGISTRYKEY);
                      return string.Empty;
                  }

                  // A missing PATH value gives an empty string, and Init treats that as a failure.
                  string path = Convert.ToString(key.GetValue("PATH", string.Empty));
                  return path;
              }
          }
  }
    }
}
