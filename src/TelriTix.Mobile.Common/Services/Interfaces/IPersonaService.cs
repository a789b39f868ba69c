using System.Collections.Generic;
using TelriTix.Mobile.Common.Models;

namespace TelriTix.Mobile.Common.Services.Interfaces
{
    public interface IPersonaService
    {
        /// <summary>
        /// PersonaService returns only personas with an element live in that country.
        /// </summary>
        List<Persona> GetPersonasAsync(string country);
    }
}
