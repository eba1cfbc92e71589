/*
 * Asynchronous store of T questions keyed by string id; add, update and delete return success, and
 * listing may ask for a fresh read.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Current.Services
{
    public interface IQuestionDataStore<T>
    {
        Task<bool> AddQuestionAsync(T question);
        Task<bool> UpdateQuestionAsync(T question);
        Task<bool> DeleteQuestionAsync(string id);
        Task<T> GetQuestionAsync(string id);
        Task<IEnumerable<T>> GetQuestionsAsync(bool forceRefresh = false);
    }
}
