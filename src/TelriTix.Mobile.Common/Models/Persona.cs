namespace TelriTix.Mobile.Common.Models
{
    public class Persona
    {
        /// <summary>
        /// Must match entries in element Personae lists exactly, including case.
        /// </summary>
        public string Name { get; set; }
    }
}
