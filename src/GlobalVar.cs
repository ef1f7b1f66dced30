/*
 * Holds one process-wide static string, RegId, which any code can read or assign.
 */
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using CommunityToolkit.Maui.Alerts;
using Microsoft.Maui.Storage;

namespace ElnoLin;

public class GlobalVar
{
    public static string RegId = "";
}
