/*
 * Supplies a fixed one-element array of CustomProcessConfiguration with a preset name, file name
 * and argument string, usable as a bindable data context.
 */
using Launcher.ProcessConfigurations;

namespace Launcher.Models.DesignContexts
{
    internal class CustomProcessSettings
    {
        public CustomProcessConfiguration[] Processes { get; set; } = new CustomProcessConfiguration[]
        {
            new CustomProcessConfiguration()
            {
                Name = "Bob",
                Filename = @"C:\hello\there",
                Arguments = "--surprise \"General Kenobi!\" --compliment \"You are a bold one!\" --spin-lightsabers"
            }
        };

    }
}
