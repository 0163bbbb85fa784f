/*
 * Declares the single call that sends a user's feedback with optional attachments.
 */
using System.Threading.Tasks;
using Abp.Application.Services;
using Ralvavik.Belnetix.feedback.Dto;

namespace Ralvavik.Belnetix.feedback
{
    public interface IFeedbackAppService : IApplicationService
    {
        Task SendFeedBack(SendFeedBackInputDto input);
    }
}
