// Stand-in for the host's NovelGeneralActivity library: the base of an activity, its inputs and the run of its steps.
using System.Collections.Generic;
using NovelProtocolInterface;

namespace NovelGeneralActivity
{
    public class ActivityProcessingStep
    {
        public ActivityProcessingStep(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class ActivityDataSource
    {
        public object DataBody { get; set; }
    }

    /// <summary>
    /// One input of an activity; the host sets its DataSource.DataBody.
    /// </summary>
    public class ActivityInputer
    {
        public ActivityDataSource DataSource { get; } = new ActivityDataSource();
    }

    public abstract class NovelGeneralActivity : INovelActivity
    {
        protected List<ActivityProcessingStep> _activityProcessingStep = new List<ActivityProcessingStep>();
        protected int _currentProcessingStepIndex = 0;
        protected INovelActivityDisplayWidget _ActivityDisplayWidget;

        public abstract string ActivityName { get; }

        public List<ActivityInputer> Inputers { get; } = new List<ActivityInputer>();

        public INovelActivityDisplayWidget ActivityDisplayWidget => _ActivityDisplayWidget;

        /// <returns>0 when done</returns>
        public virtual int Init()
        {
            return 0;
        }

        public virtual void Uninit()
        {
        }

        public virtual int OnCustomPanelCommand(string strCommandID, object value)
        {
            return 0;
        }

        /// <summary>
        /// Does the current step; the base moves on to the next one.
        /// </summary>
        protected virtual int DataProcessingStep()
        {
            _currentProcessingStepIndex++;
            return 0;
        }

        /// <summary>
        /// Runs the steps from the current one to the last.
        /// </summary>
        public void RunProcessingSteps()
        {
            while (_currentProcessingStepIndex < _activityProcessingStep.Count)
                DataProcessingStep();
        }

        /// <summary>
        /// Goes back to step n and runs from there.
        /// </summary>
        public void RestartStep(int n)
        {
            _currentProcessingStepIndex = n;
            RunProcessingSteps();
        }
    }
}
