/*
 * Plain settable data: an id, title, count and checked flag.
 */
namespace ElnoLin
{
    internal class DoseScreenModel
    {
        public int iCount { get; set; }
        public int id { get; set; }
        public string title { get; set; }
        public bool isCheck { get; set; }

    }
}
