/*
 * Holds an applet's name, its AppletType and an integer mask. Every read and write of these goes
 * through one shared lock object, so callers on different threads see consistent values.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace GARRADEX.CardCAPICSP
{
  [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
  public class AppletDetails : IAppletDetails
  {
    private readonly string _appletName;
    private          AppletType _appletType;
    private          int _appletMask;

    protected object _lockObj = new object();

    private AppletDetails()
    {
    }

    public AppletDetails(AppletType aType, string appletName)
    {
      // Both arguments are required. A null type or name is rejected with a plain Exception, not
      // an ArgumentNullException.
      if (aType == null || appletName == null)
      {
        throw new Exception("One or more of the supplied arguments is invalid.");
      }

      _appletType = aType;
      _appletName = appletName;
      // The mask starts at zero, and only the AppletMask setter changes it.
      _appletMask = 0;
    }

    public virtual AppletType AppletType
    {
      get
      {
        lock (_lockObj)
        {
          return _appletType;
        }
      }

      set
      {
        lock (_lockObj)
        {
          _appletType = value;
        }
      }
    }

    public virtual string AppletName
    {
      get
      {
        lock (_lockObj)
        {
          return _appletName;
        }
      }
    }

    /// <summary>
    /// Reads through the current AppletType, so replacing AppletType changes the ID reported here.
    /// </summary>
    public virtual int AppletID
    {
      get
      {
        lock (_lockObj)
        {
          return _appletType.AppletID;
        }
      }
    }

    public virtual int AppletMask
    {
      get
      {
        lock (_lockObj)
        {
          return _appletMask;
        }
      }

      set
      {
        lock (_lockObj)
        {
          _appletMask = value;
        }
      }
    }
  }
}
