/*
 * Runs one in-memory QuestionDataStore through add, get, update and delete, counting against
 * whatever questions it is seeded with. An update replaces the stored question by Id and moves it
 * to the end of the list. Deleting an unknown Id still returns true.
 */
using System.Linq;
using System.Threading.Tasks;
using Current.Models;
using Current.Services;
using Xunit;

namespace Current.Tests
{
    public class QuestionDataStoreTests
    {
        [Fact]
        public async Task AddsUpdatesDeletesAndFindsQuestions()
        {
            IQuestionDataStore<Question> store = new QuestionDataStore();
            int seeded = (await store.GetQuestionsAsync()).Count();
            Question first = (await store.GetQuestionsAsync()).First();

            Question added = new Question { Id = "q1", Text = "Where is the gauge?", Detail = "<p>At the dam.</p>" };
            Assert.True(await store.AddQuestionAsync(added));
            Assert.Same(added, await store.GetQuestionAsync("q1"));

            // Reusing a seeded Id makes this an update, so the count grows only by the one added
            // question.
            Question updated = new Question { Id = first.Id, Text = "Changed", Detail = "" };
            Assert.True(await store.UpdateQuestionAsync(updated));
            Assert.Equal("Changed", (await store.GetQuestionAsync(first.Id)).Text);
            Assert.Same(updated, (await store.GetQuestionsAsync()).Last());
            Assert.Equal(seeded + 1, (await store.GetQuestionsAsync()).Count());

            Assert.True(await store.DeleteQuestionAsync("q1"));
            Assert.Null(await store.GetQuestionAsync("q1"));
            Assert.True(await store.DeleteQuestionAsync("unknown"));
            Assert.Equal(seeded, (await store.GetQuestionsAsync()).Count());
        }
    }
}
