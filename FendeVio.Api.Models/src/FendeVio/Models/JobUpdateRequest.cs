/*
 * Carries an optional JSON patch, an integer token and a patch-logic switch for a job update.
 */
using Newtonsoft.Json.Linq;

namespace FendeVio.Models;

public class JobUpdateRequest
{
	public JToken? Patch { get; set; }
	public int Token { get; set; }
	public bool UseNewPatchLogic { get; set; }
}
