
namespace PrivaVia.Cabinet.Server.Server.Artifacts
{
    /// <summary>Class defining various Status Enums</summary>
    public static class ArtifactStatus
    {
        /// <summary>Defines the possible Bpm Status states</summary>
        public enum Status
        {
            /// <summary>Indicates that the state is failed, that is the status has already been checked and is not active</summary>
            Failed = 0,
            /// <summary>Indicates that the state is active</summary>
            Active = 1,
            /// <summary>Indicates that the state is Stopped, that is the status is Enabled or Disabled</summary>
            Disabled = 2
        }
    }
}
