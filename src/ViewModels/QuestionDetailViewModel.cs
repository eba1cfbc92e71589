/*
 * Holds one question for a detail page and uses its text as the title.
 */
using Current.Models;

namespace Current.ViewModels
{
    public class QuestionDetailViewModel : BaseViewModel
    {
        public Question Question { get; set; }

        public QuestionDetailViewModel(Question question)
        {
            Title = question.Text;
            Question = question;
        }
    }
}
