/*
 * Plain data holder with four string properties and no behavior.
 */
namespace ElnoLin {
    public class OtherItemList {
        public string iCount { get; set; }
        public string id { get; set; }
        public string Name { get; set; }
        public string Desc { get; set; }
    }
}
