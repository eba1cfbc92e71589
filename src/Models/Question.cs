/*
 * Plain data holder pairing a question's text with its detail content.
 */
namespace Current.Models
{
    public class Question
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Detail { get; set; }
    }
}
