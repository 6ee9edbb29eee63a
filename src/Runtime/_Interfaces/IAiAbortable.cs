using Fennelia.Utilities;

namespace Fennelia.UtilityAI
{
	public interface IAiAbortable
	{
		// abort ends with a callback that allows mid-repeat abort graceful finishing
		Async<AiAbortPayload> Abort(AbortMode mode = AbortMode.Graceful);
	}	
}
