/*
 * Holds one success flag that is set at construction and can only be read.
 */
namespace Fennelia.UtilityAI {
  public class AiAbortPayload {
    public AiAbortPayload(bool successful) {
      Successful = successful;
    }
    
    public bool Successful { get; }
  }
}
