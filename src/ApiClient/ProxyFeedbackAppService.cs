/*
 * Maps IFeedbackAppService onto api/services/app/Feedback/{method}. Feedback is a JSON POST whose
 * result is discarded.
 */
using System.Threading.Tasks;
using Ralvavik.Belnetix.feedback;
using Ralvavik.Belnetix.feedback.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    public class ProxyFeedbackAppService : ProxyAppServiceBase, IFeedbackAppService
    {
        public Task SendFeedBack(SendFeedBackInputDto input) => PostAsync("SendFeedBack", input);
    }
}
