/*
 * Declares CustomFrame, a Frame subclass that adds no members.
 */
namespace ElnoLin
{
    public class CustomFrame : Frame
    {
    }
}
