/*
 * Keeps an in-memory list of questions and serves add, update, delete and lookup over it through
 * task-returning methods. The list is seeded with nine sample entries, and each sample's Detail is
 * an HTML fragment prefixed by a shared style block. Every method completes synchronously via
 * Task.FromResult, and nothing is persisted, so each new instance starts again from the samples
 * with fresh GUIDs. Lookups match on Id, and all mutating methods report true whatever the
 * outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json;
using System.Net.Http;
using Current.Models;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace Current.Services
{
    public class QuestionDataStore : IQuestionDataStore<Question>
    {
        /// <summary>
        /// Backing store shared by all methods; order follows insertion, and an update moves its
        /// entry to the end.
        /// </summary>
        List<Question> questions;
        /// <summary>
        /// Style block prepended to every sample Detail so each HTML fragment carries its own
        /// fonts, spacing and link colour.
        /// </summary>
        readonly string css = @"
            <style>
                * { margin: 0; padding: 0 }
                html, body { font-size: 14pt; font-family: -apple-system; }
                a { color: #606060; }
                p { margin: .5em 0; line-height: 130%; }
                li { margin: .5em 0 0 1.5em; line-height: 130%; }
                td, th { font-size: 14pt; }
            </style>";

        public QuestionDataStore()
        {
            questions = new List<Question>();
            // Each sample gets a new GUID, so Ids differ between instances and runs, and callers
            // cannot rely on fixed Ids for these entries.
            var mockItems = new List<Question>
            {
                new Question { Id = Guid.NewGuid().ToString(), Text="Who is responsible for managing the lake elevation on Lake Tordetia?", Detail=css+"<p>The Lake Tordetia Hydroelectric Project is owned and operated by Tordetia County Public Utility District and regulated by the Federal Energy Regulatory Commission (FERC Project No. 637) under a 50-year license issued November 6, 2006.</p>" },
                new Question { Id = Guid.NewGuid().ToString(), Text="Why does the water level change?", Detail=css+"<p>Lake levels rise and fall naturally with seasonal changes due to the runoff in the tributaries and rainfall. The elevation of Lake Tordetia is lower every fall and winter to make room for spring runoff from mountain snowpack. The lake fills each spring at varying rates, depending on weather, snowpack and other conditions.</p>" },
                new Question { Id = Guid.NewGuid().ToString(), Text="Could the PUD guarantee lake level elevations?", Detail=css+"<p>No. Lake elevations cannot be guaranteed because there are many influences that can change rapidly. Flexibility for managing the lake is needed to address many factors, including precipitation, temperature, snowpack conditions, the amount and timing of spring runoff, and meeting requirements within the hydro project’s federal operating license.</p>" },
                new Question { Id = Guid.NewGuid().ToString(), Text="What are the operating objectives in the federal License?", Detail=css+"<p>According to the federal hydro project license, Tordetia PUD is required to make every reasonable effort to comply with these seven objectives:<ol><li>Maintaining minimum flows in the Tordetia River (this objective has priority over lake levels);</li><li>Reducing high flows in the Tordetia River (this objective has priority over lake levels);</li><li>Satisfying regulatory requirements for flood control (adjusting lake level);</li><li>Providing usable lake levels for recreation(which varies between elevation 1, 090 and 1, 098 ft., depending on the slope of the shoreline and boat dock configurations);</li><li>Reduce shoreline erosion;</li><li>Preventing fish passage blockages (due to tributary barriers); and</li><li>Minimizing the effect of refill on attainment of flow objectives for salmon in the mainstem Columbia River.</li></ol>" },
                new Question { Id = Guid.NewGuid().ToString(), Text="What are the target elevations in the federal License?", Detail=css+"<p>The license requirement states that Tordetia PUD shall seek to achieve, to the extent consistent with the operating objectives above, the following target elevations:</p><table><tr><th>May 1</th><td>1087.6</td></tr><tr><th>June 1</th><td>1094.0</td></tr><tr><th>July 1</th><td>1098.0</td></tr><tr><th>Aug 1</th><td>1099.0</td></tr><tr><th>Sept 7</th><td>1098.7</td></tr><tr><th>Oct 1</th><td>1097.2</td></tr></table>" },
                new Question { Id = Guid.NewGuid().ToString(), Text="What is the definition of full lake or full pool?", Detail=css+"<p>Since the first license was issued in the early 1920s, full pool has been defined by the Project License as 1,098 feet. The project maximum elevation is 1,100 feet and the minimum drawdown elevation is 1,079 feet.</p>" },
                new Question { Id = Guid.NewGuid().ToString(), Text="How were target elevations developed, and who agreed to them?", Detail=css+"<p>The target elevations were negotiated by the public, by local, state, and federal agencies, by tribes and others during the Lake Tordetia Project relicensing process (1998-2003) to balance the many different and sometimes conflicting interests related to lake operations. Agreements and management plans regarding lake level, recreation, erosion, fish, wildlife, cultural and other resources during relicensing were captured in a Comprehensive Settlement Agreement submitted to FERC on Oct. 8, 2003.</p>" },
                new Question { Id = Guid.NewGuid().ToString(), Text="Who can I contact if I have questions related to lake levels?", Detail=css+"<p>Email: <a href=\"mailto:contactus@lakeutility.example\">contactus@lakeutility.example</a></p><p>Phone: (555) 010 - 0100</p><p>Toll - free: (800) 555 - 0100</p><p>Information line: (555) 010 - 0200 - Recorded messages on parks, river flows, fish counts and conservation tips.</p><p>Hearing impaired TTY: (555) 010 - 0300.</p>" },
                new Question { Id = Guid.NewGuid().ToString(), Text="What are some additional resources related to lake levels?", Detail=css+"<p>These resources are available on the lakeutility.example website:</p><ul><li><a href=\"https://www.lakeutility.example/lake-levels\">full lake level graph</a></li><li><a href=\"https://www.lakeutility.example/lake-levels-faqs\">full list of Lake Level FAQs</a></li></ul>" },
            };

            // Copies the samples into the backing list one by one; the temporary list is not kept.
            foreach (var item in mockItems)
            {
                questions.Add(item);
            }
        }

        /// <summary>
        /// Appends without checking for an existing Id, so adding twice leaves two entries with the
        /// same Id, and lookups then return the first of them.
        /// </summary>
        public async Task<bool> AddQuestionAsync(Question question)
        {
            questions.Add(question);

            // Task.FromResult is already complete, so the await returns at once on the calling
            // thread.
            return await Task.FromResult(true);
        }

        public async Task<bool> UpdateQuestionAsync(Question question)
        {
            // Finds the first entry with the same Id; if none exists this yields null,
            // Remove(null) removes nothing, and the Add below turns the call into an insert.
            // Example: updating Id "x" in [x, y] gives [y, x'], with the new object placed at the
            // end.
            var _question = questions.Where((Question arg) => arg.Id == question.Id).FirstOrDefault();
            questions.Remove(_question);
            questions.Add(question);

            return await Task.FromResult(true);
        }

        public async Task<bool> DeleteQuestionAsync(string id)
        {
            // Only the first matching entry is removed; an unknown id leaves the list unchanged,
            // yet the method still returns true.
            var _question = questions.Where((Question arg) => arg.Id == id).FirstOrDefault();
            questions.Remove(_question);

            return await Task.FromResult(true);
        }

        public async Task<Question> GetQuestionAsync(string id)
        {
            // Returns null when no entry has the given id.
            return await Task.FromResult(questions.FirstOrDefault(s => s.Id == id));
        }

        /// <summary>
        /// forceRefresh has no effect, since there is no other source to reload from.
        /// </summary>
        public async Task<IEnumerable<Question>> GetQuestionsAsync(bool forceRefresh = false)
        {
            // Hands out the backing list itself rather than a copy, so callers see later adds and
            // deletes, and changing the list while a caller enumerates it makes that enumeration
            // throw.
            return await Task.FromResult(questions);
        }
    }
}
