/*
 * Declares a nested contract whose implementers supply one parameterless closeApplication method.
 */
using Microsoft.Maui.Controls;
namespace ElnoLin;
public partial class PatientDashboard : ContentPage
{
	        public interface ICloseApplication
        {
            void closeApplication();
        }
}
