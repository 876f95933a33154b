/*
 * Listener contract with one callback that receives the sender of a transform change.
 */
namespace LORRAVIA
{
  public interface ITransformChangedListener
  {
    void TransformChanged(object sender);
  }
}
