/*
 * Wraps a System.Collections.BitArray so that assigning an index past the end grows it to index +
 * 1 bits instead of throwing; reading past the end still throws, and SetLength can shrink it,
 * dropping the trailing bits.
 */
using System.Collections;

namespace Assets.Network.BitUtils {
  public class ExpandableBitArray : IEnumerable {

    private readonly BitArray buff;

    public ExpandableBitArray(int length) {
      buff = new BitArray(length);
    }

    public ExpandableBitArray(bool[] buff) {
      this.buff = new BitArray(buff);
    }

    public bool this[int index] {
      get {
        return buff[index];
      }
      set {
        if (index >= buff.Length) buff.Length = index + 1;
        buff[index] = value;
      }
    }

    public IEnumerator GetEnumerator() {
      return buff.GetEnumerator();
    }

    public int GetLength() {
      return buff.Length;
    }

    public void SetLength(int length) {
      buff.Length = length;
    }
  }
}
