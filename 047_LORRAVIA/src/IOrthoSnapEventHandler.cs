
/*
 * Extends ISnapEventHandler with one method that returns a LORRAVIA2DPoint as the ortho origin.
 */
namespace LORRAVIA
{
  public interface IOrthoSnapEventHandler :  ISnapEventHandler
  {
    LORRAVIA2DPoint GetOrthoOrigin();
  }
}
