/*
 * This is an empty options type for the action; it holds no settings.
 */
namespace Talrenia.Accounting.Workflow.Actions.SOHeader
{
    public class SendSOConfirmationEmailOptions
    {
      
    }
}
