/*
 * Pairs an option over IDecisionInput with an aborted flag; both are set only by the constructor.
 */
namespace Fennelia.UtilityAI {
  public class AiThinkPayload {
    public AiThinkPayload(IAiOption<IDecisionInput> option, bool aborted) {
      Option  = option;
      Aborted = aborted;
    }

    public bool                    Aborted { get; }
    public IAiOption<IDecisionInput>  Option  { get; }
  }
}
