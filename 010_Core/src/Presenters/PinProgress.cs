/*
 * Immutable pair of a progress step's text and its numeric value, both fixed at construction.
 */
namespace Core.Presenters
{
  public class PinProgress
  {
    public PinProgress(string step, int progress)
    {
      this.step = step;
      this.progress = progress;
    }

    private readonly string step;

    public string Step
    {
      get { return step; }
    }

    private readonly int progress;

    public int Progress
    {
      get { return progress; }
    }
  }
}
