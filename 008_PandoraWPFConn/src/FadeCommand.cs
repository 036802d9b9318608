using System;

namespace PandoraWPFConn
{
  /// <summary>
  /// Encapsulates a fade command that fades a variable starting 
  /// at fadeFrom to fadeTo over a duration of fadeDuration.
  /// The API allows calling it to make one increment of the fade command
  /// and eventually return a flag to show completion.
  /// </summary>
  public class FadeCommand
  {
    /// <summary>
    /// Number of milliseconds between fades command.  Fade full cycle consists of
    /// several ABI calls
    /// </summary>
    public const int FadeCommandInterval = 20;

    /// <summary>
    /// Constructor also sets up and cues up volume encapsulated object in
    /// the starting state and as per parameter values.
    /// </summary>
    public FadeCommand(Func<double, bool> fadeFunc, double fadeFrom, double fadeTo, int fadeDuration)
    {
      fadeFunction = fadeFunc;
      toValue = fadeTo;
      if (fadeDuration == 0)
      {
        throw new ArgumentNullException("fadeDuration");
      }
      if (fadeTo == fadeFrom)
      {
        throw new ArgumentException("fadeTo == fadeFrom");
      }
      // Step count is the duration divided by the 20 ms interval. For example, 1000 ms gives 50
      // steps, so fading from 0 to 1 moves 0.02 per step.
      double uSNumberOfSteps = (double)fadeDuration / (double)FadeCommandInterval;
      deltaValue = (fadeTo - fadeFrom) / uSNumberOfSteps;

      // The start value is applied here, before any NextStep call. The fade function's result is
      // ignored at this point.
      fadeFunction(currentValue = fadeFrom);
    }

    /// <summary>
    /// Goes to the next step of the fade command.  Returns the result of the fade function,
    /// or TRUE if the fade command was already finished.
    /// </summary>
    public bool NextStep()
    {
      // Once the fade is finished, the fade function is never called again.
      if (IsFinished)
      {
        return true;
      }
      currentValue += deltaValue;
      if (deltaValue > 0.0F)
      {
        // The 0.0001 tolerance absorbs floating-point drift. The last step then snaps exactly to
        // the target instead of overshooting or needing one more tiny step.
        if (currentValue > toValue - 0.0001)
        {
          currentValue = toValue;
          IsFinished = true;
        }
      }
      else
      {
        if (currentValue < toValue + 0.0001)
        {
          currentValue = toValue;
          IsFinished = true;
        }
      }

      // On the finishing step this receives exactly toValue.
      return fadeFunction(currentValue);
    }

    /// <summary>
    /// Indicates whether fade command encapsulated in this object is finished
    /// </summary>
    public bool IsFinished
    { get; private set; }

    private double currentValue;
    private double deltaValue;
    private double toValue;
    private Func<double, bool> fadeFunction;
  }
}
