using System.Drawing;

namespace TelriTix.Mobile.Common.Models
{
    public class PersonaRequest
    {
        public Persona Persona         { get; set; }
        public Color   BackgroundColor { get; set; }

        public string PersonaName => Persona.Name;

        /// <summary>
        /// Returns the bare name for text display, and throws when Persona is null.
        /// </summary>
        public override string ToString() => Persona.Name;
    }
}
