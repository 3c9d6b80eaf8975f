/*
 * Wraps an integer applet ID, checks it against an upper bound when constructed, and reads it
 * under a lock.
 */
using System;

namespace GARRADEX.CardCAPICSP
{
  /// <summary>
  ///     Base constructor for defining applet types
  /// </summary>
  public class AppletType : IAppletType
  {
    public static readonly int UNKNOWN = 0;

    /// <summary>
    /// Upper bound on IDs is 2^30 = 1073741824, so the constructor accepts 1073741823 but rejects
    /// 1073741824.
    /// </summary>
    public static readonly int TYPE_MAX = (int) Math.Pow(2, 30);

    public static readonly int ALL_FOR_CARDTYPE = (int) Math.Pow(2, 31);

    private                int _appletId;

    protected readonly object _lockObj = new object();

    protected AppletType()
    {
    }

    public AppletType(int id)
    {
      // Only the upper bound is checked, so zero and negative IDs pass.
      if (id >= TYPE_MAX)
      {
        throw new Exception("Invalid applet ID supplied. Applet ID is greater than, or equal to TYPE_MAX.");
      }

      _appletId = id;
    }

    public int AppletID
    {
      get
      {
        lock (_lockObj)
        {
          return _appletId;
        }
      }

      set => _appletId = value;
    }
  }
}
