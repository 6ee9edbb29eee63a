/*
 * Wraps one option in a readonly field that is set once at construction.
 */
namespace Fennelia.UtilityAI {
  public class AiDecisionData {
    public readonly IAiOption<IDecisionInput> Option;

    public AiDecisionData(IAiOption<IDecisionInput> option) {
      Option = option;
    }
  }
}
