// Stand-in for the maker's workflow engine (Talrenia.Workflow). The engine is not rebuilt: an
// action is constructed with its settings, which carry the workflow record's id, and its Run is
// called, as the engine would do.
namespace Talrenia.Workflow.Data
{
    public interface IWorkflowDbContext<TKey> where TKey : struct, IEquatable<TKey> { }
}

namespace Talrenia.Workflow.ViewModels
{
    public class WorkFlowViewModel<TKey> where TKey : struct, IEquatable<TKey> { }
}

namespace Talrenia.Workflow.Actions
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityActionAttribute : Attribute
    {
        public string DisplayName { get; set; }
    }

    /// <summary>The settings the engine hands an action: the id of the record the workflow runs on.</summary>
    public class ActivityActionBaseSettings<TKey> where TKey : struct, IEquatable<TKey>
    {
        public TKey RecordID { get; set; }
    }

    public abstract class ActivityActionBase<TKey, TOptions, TRecord> where TKey : struct, IEquatable<TKey>
    {
        protected readonly IServiceProvider serviceProvider;
        protected readonly ActivityActionBaseSettings<TKey> workflow;

        protected ActivityActionBase(IServiceProvider serviceProvider, ActivityActionBaseSettings<TKey> settings)
        {
            this.serviceProvider = serviceProvider;
            workflow = settings;
        }

        public abstract Task Run(CancellationToken cancellationToken);
    }
}
