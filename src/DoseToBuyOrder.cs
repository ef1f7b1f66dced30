/*
 * Declares DoseToBuyOrder, a class with no members.
 */
namespace ElnoLin
{
    public class DoseToBuyOrder
    {
    }
}
