/*
 * Plain data holder for an item with string id, text and description.
 */
namespace Current.Models
{
    public class Item
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }
    }
}
