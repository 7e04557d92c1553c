/*
 * Holds one comment's numeric id, its text and its author, all settable.
 */
namespace CyvaVel.WcfClient.ClientCore{
    public class Comment
    {
        public int Id { get; set; }
        public string Text { get; set; }
        public string Author { get; set; }
    }
}
