/*
 * Keeps an in-memory list of server certificate thumbprints the user has trusted and persists it
 * in trusted.servers.dat under local app data. Each thumbprint is encrypted with DPAPI for the
 * current user and stored as one Base64 line. The list is loaded once in the constructor, and the
 * whole file is rewritten on every TrustThumbprint call.
 */
using ralvaTra.Patient.Data;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ralvaTra.Patient.ViewModels.Logics
{
  class TrustedThumbprintsManager
  {
    #region private ILog _logger

    private ILog _logger = LogManager.GetLogger(typeof(TrustedThumbprintsManager));
    #endregion

    /// <summary>
    /// Passed as the optional entropy to both Protect and Unprotect, so lines written with any
    /// other entropy cannot be read back.
    /// </summary>
    private readonly byte[] entryopy = Encoding.UTF8.GetBytes("why bother with entropy?");
    private readonly string _filePath = Path.Combine(CommonPaths.LocalAppData, "trusted.servers.dat");
    private List<string> _trustedThumbprints;


    #region Constructors

    #region TrustedThumbprintsManager()

    public TrustedThumbprintsManager()
    {
      // Any load failure, such as a line that is not Base64 or was protected by another Windows
      // user, discards all entries, including those already decoded, and the list starts empty.
      try
      {
        _LoadTrustedThumbprints();
      }
      catch (Exception e)
      {
        _logger.Error(e);
        _trustedThumbprints = new List<string>();
      }
    }
    #endregion

    #endregion

    #region internal methods

    #region IsThumbprintTrusted

    internal bool IsThumbprintTrusted(string thumbprint)
    {
      // Exact, case-sensitive match against the stored strings.
      return _trustedThumbprints.Contains(thumbprint);
    }
    #endregion

    #region TrustThumbprint

    internal void TrustThumbprint(string thumbprint)
    {
      // A duplicate is added again. If saving fails, the thumbprint stays trusted only for this
      // instance's lifetime.
      _trustedThumbprints.Add(thumbprint);
      // save trusted thumbprints
      try
      {
        _SaveTrustedThumbprints();
      }
      catch (Exception e)
      {
        _logger.Error(e);
      }
    }
    #endregion

    #endregion

    #region private methods


    #region _LoadTrustedThumbprints() - load from file

    private void _LoadTrustedThumbprints()
    {
      var encData = new string[0];

      // No file means no trusted servers.
      if (File.Exists(_filePath))
      {
        encData = File.ReadAllLines(_filePath);
      }

      _trustedThumbprints = new List<string>();
      foreach (var s in encData)
      {
        _trustedThumbprints.Add(Encoding.UTF8.GetString(
                                                        ProtectedData.Unprotect(System.Convert.FromBase64String(s),
                                                                                entryopy,
                                                                                DataProtectionScope.CurrentUser)));
      }
    }
    #endregion

    #region _SaveTrustedThumbprints() - save to file

    private void _SaveTrustedThumbprints()
    {
      var encData = new List<string>();
      foreach (var s in _trustedThumbprints)
      {
        encData.Add(System.Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(s), entryopy,
                                                                        DataProtectionScope.CurrentUser)));
      }

      // The file is rebuilt from the full list each time rather than appended to.
      if (File.Exists(_filePath))
      {
        File.Delete(_filePath);
      }

      File.WriteAllLines(_filePath, encData, Encoding.UTF8);
    }
    #endregion

    #endregion
  }
}
