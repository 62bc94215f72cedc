/*
 * Groups the settings for one run: task parameters, agent login and password, screen width and
 * height, detailed-log flag and task id, with a parameterless constructor for serializers.
 */
using System.Collections.Generic;

namespace Agent.Core.SerializationTypes
{
    public class ParamsForSend
    {
        public List<ComplexTaskParameters> TaskParameters { get; set; }
        public string AgentLogin { get; set; }
        public string AgentPassword { get; set; }
        public int ScreenWidth { get; set; }
        public int ScreenHeight { get; set; }
        public bool IsDetailedLog { get; set; }
        public int TaskId { get; set; }

        public ParamsForSend()
        {

        }
    }
}
