/*
 * Holds patient protocols and the currently selected one.
 */
using System.Collections.Generic;
namespace ElnoLin
{
	public class ProtocolModel
	{
        public List<PatientProtocol> AllProtocols { get; set; }
        public PatientProtocol SelectedProtocol { get; set; }
        /// <summary>
        /// Both properties stay null until set.
        /// </summary>
        public ProtocolModel()
		{
		}
	}
}
