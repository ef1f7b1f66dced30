/*
 * Declares CustomEntry, an Entry subclass that adds no members.
 */
namespace ElnoLin
{
    public class CustomEntry : Entry
    {
    }
}
