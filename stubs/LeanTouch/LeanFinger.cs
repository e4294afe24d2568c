// Stand-in for Lean Touch: a finger as the input callbacks hand it over; no input arrives.
namespace Lean.Touch
{
    public class LeanFinger
    {
    }
}
