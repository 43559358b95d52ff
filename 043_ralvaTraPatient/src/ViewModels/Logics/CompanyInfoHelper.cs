/*
 * Fetches banner and icon images for each server connection over a net.tcp WCF channel and caches
 * them on disk, each next to a .hash file. For every connection it reads the cached checksums and
 * sends them in a BrandingInfo request. Depending on the reply it rewrites, keeps or deletes the
 * local files, then raises the connection's icon and banner change notification. All of it is
 * skipped when the IsCompanyInfoEnabled app setting is false.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using log4net;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using Toolbox.Utils;

namespace ralvaTra.Patient.ViewModels.Logics
{
  public class CompanyInfoHelper
  {
    private static readonly ILog _logger = LogManager.GetLogger(typeof(CompanyInfoHelper));

    /// <summary>
    /// Only a value that parses as false disables the feature. A missing key, an unparseable value
    /// such as "no", or an error reading configuration all yield true.
    /// </summary>
    private static bool _IsEnabled()
    {
      try
      {
        var value = ConfigurationManager.AppSettings["IsCompanyInfoEnabled"];

        if (value == null)
        {
          return true;
        }

        if (bool.TryParse(value, out bool result))
        {
          return result;
        }

        return true;
      }
      catch
      {
        return true;
      }
    }

    public Task DownloadCompanyInfoAsync(System.Collections.Generic.IEnumerable<IConnection> connections)
    {
      // When disabled, this returns a no-op task before the null check, so null connections are
      // accepted in that case.
      if (!_IsEnabled())
      {
        return Task.Run(() => { });
      }

      if (connections == null)
        throw new ArgumentNullException("connections");

      // All per-connection downloads run concurrently, and the returned task completes once every
      // one has finished. Each download handles the errors from its own request.
      return Task.Run(async () =>
      {
        await Task.WhenAll(connections.Select(_DownloadIconAndBannerForConnectionAsync));
      });
    }

    private async Task _DownloadIconAndBannerForConnectionAsync(IConnection connection)
    {
      if (!_IsEnabled())
      {
        await Task.Run(() => { });
        return;
      }

      // Waits 1500 to 1999 ms, because the upper bound of Next is exclusive. The wait blocks the
      // thread and comes before the first await, so the Select in DownloadCompanyInfoAsync
      // performs these waits one after another.
      Thread.Sleep(new Random().Next(1500, 2000));
      var cf = (ChannelFactory<ICompanyInfo>) null;

      try
      {
        #region read files from disk

        var bannerPath = ClientSideCompanyInfoPaths.BannerPath(connection);
        var iconPath = ClientSideCompanyInfoPaths.IconPath(connection);

        // Both cached checksums are read in parallel. A missing .hash file yields an empty array,
        // and the request then carries that empty array.
        var bannerChecksumTask = _GetChecksumAsync(bannerPath);
        var iconChecksumTask = _GetChecksumAsync(iconPath);

        await Task.WhenAll(bannerChecksumTask, iconChecksumTask);

        var bannerChecksum = bannerChecksumTask.Result;
        var iconChecksum = iconChecksumTask.Result;

        #endregion

        var bindingsFactory = new BindingsFactory(BindingsFactory.Schemes.Net_Tcp, true, false);
        // The channel targets port 80 on the connection's host.
        cf = new ChannelFactory<ICompanyInfo>(
          bindingsFactory.CreateCompanyInfoBinding(), 
          new EndpointAddress(bindingsFactory.CreateCompanyInfoEndpointUri(80, connection.Host)));
        
        var info = await cf.CreateChannel().GetBrandingInfoAsync(new BrandingInfo()
        {
          BannerImageChecksum = bannerChecksum,
          IconImageChecksum = iconChecksum
        });

        #region store files on disk

        // Banner and icon are stored in parallel. Each reply buffer decides whether its file is
        // rewritten, left alone or deleted (see _WriteLogoFileAsync).
        await Task.WhenAll(_WriteLogoFileAsync(bannerPath, info.BannerImage, info.BannerImageChecksum),
                 _WriteLogoFileAsync(iconPath, info.IconImage, info.IconImageChecksum));

        #endregion
      }
      catch (EndpointNotFoundException) { }
      catch (AggregateException ex)
      {
        // Inner CommunicationExceptions whose message starts with that text are skipped. Every
        // other inner exception logs the whole aggregate.
        foreach (var innerException in ex.InnerExceptions)
        {
          if (innerException is CommunicationException ce && ce.Message.StartsWith("The server did not provide a meaningful reply"))
            continue;

          _logger.Error(ex);
        }
      }
      catch (CommunicationException) { /* Ignore errors. We could log them, although that will flood our log file.*/
      }
      catch (TimeoutException ex)
      {
        _logger.Error(ex);
      }
      catch (Exception ex)
      {
        _logger.Error("Unexpected exception", ex);
      }
      finally
      {
        // Runs whatever the outcome, so listeners re-read the icon and banner even after a failed
        // download.
        if (connection != null)
        {
          connection.SendIconAndBannerPropertyChanged();
        }

        if (cf != null)
        {
          // Close can throw on a faulted channel factory. Abort then tears it down without the
          // graceful shutdown.
          try
          {
            cf.Close();
          }
          catch
          {
            cf.Abort();
          }
        }
      }
    }

    private static async Task _WriteLogoFileAsync(string path, byte[] fileBuffer, byte[] hash)
    {
      // An empty buffer leaves the cached image and hash untouched, null deletes both, and any
      // other buffer overwrites both.
      if (fileBuffer != null && fileBuffer.Length == 0)
        return;

      if (path == null)
        return;

      var dir = Path.GetDirectoryName(path);
      // For example, banner.png gives banner.hash, the same name that _GetChecksumAsync reads.
      var hashPath = Path.ChangeExtension(path, ".hash");

      // Directory creation and deletion go through retrying helpers on a pool thread, and this
      // finishes before any write starts.
      await Task.Run(() =>
      {
        if (!Directory.Exists(dir))
        {
          RobustIO.CreateDirectory(dir, 15);
        }

        if (fileBuffer == null)
        {
          Tools.PerformIOActionWithRetry(() =>
          {
            File.Delete(path);
            File.Delete(hashPath);
          }, TimeSpan.FromSeconds(15));
        }
      });

      if (fileBuffer != null)
      {
        var file = File.Create(path, 4096, FileOptions.Asynchronous);
        // A continuation closes each stream whether the write succeeded or faulted. Awaiting the
        // continuations means both files are closed when this method returns.
        var writeLogoTask = file.WriteAsync(fileBuffer, 0, fileBuffer.Length).ContinueWith(t => file.Close());

        var hashFile = File.Create(hashPath, 32, FileOptions.Asynchronous);
        var writeHashTask = hashFile.WriteAsync(hash, 0, hash.Length).ContinueWith(t => hashFile.Close());

        await Task.WhenAll(writeLogoTask, writeHashTask);
      }
    }

    /// <summary>
    /// Returns the stored checksum for the image at path, read from its sibling .hash file. The
    /// result is an empty array if that file is absent, otherwise a 32-byte buffer.
    /// </summary>
    private Task<byte[]> _GetChecksumAsync(string path)
    {
      var checksum = new byte[0];

      var hashPath = Path.ChangeExtension(path, ".hash");
      if (!File.Exists(hashPath))
      {
        return Task.FromResult(checksum);
      }

      checksum = new byte[32];

      var file = new FileStream(hashPath, FileMode.Open, FileAccess.Read, FileShare.Read, 32, true);

      // If the file holds fewer than 32 bytes, the rest of the buffer stays zero. The chained
      // continuations close the stream and then yield the same array.
      return file.ReadAsync(checksum, 0, checksum.Length).ContinueWith(t => file.Close()).ContinueWith(t => checksum);
    }
  }
}
