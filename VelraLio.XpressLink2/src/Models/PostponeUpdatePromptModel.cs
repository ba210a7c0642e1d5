using Common.Data.Utilities.DeviceUpdateRequest;

namespace VelraLio.XpressLink2.Models
{
    /// <summary>
    /// What the postpone-update prompt shows: the kind of update and how many more times the user
    /// may still put it off by choosing to load it manually.
    /// </summary>
    internal class PostponeUpdatePromptModel
    {
        public int PostponeCount { get; private set; }
        public UpdateType UpdateType { get; private set; }

        public PostponeUpdatePromptModel(int postponeCount, UpdateType updateType)
        {
            PostponeCount = postponeCount;
            UpdateType = updateType;
        }
    }
}
