/*
 * Selection modes given distinct power-of-two values, with zero meaning none.
 */
namespace LORRAVIA
{
  public enum eSelectionMode
  {
    SelectNone = 0,
    SelectNodes = 1,
    SelectVertices = 2,
    SelectSegments = 4
  }
}
