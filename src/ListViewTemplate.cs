/*
 * Plain data holder pairing a display name with an integer ordering number.
 */
namespace ElnoLin;

public class ListViewTemplate
{
    public string Name { get; set; }
    public int OrderNumber { get; set; }
}
