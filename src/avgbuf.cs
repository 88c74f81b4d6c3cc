/*
 * Keeps a fixed-size history of floats, newest first, and returns the mean of the newest count
 * entries; Init must run before add.
 */
namespace XFile
{
    public class avgbuf
    {
        float[] buf;
        float avg;
        int size;

        public void Init(int c)
        {
            size = c;
            buf = new float[size];
        }

        public float add(float val, int count)
        {
            for (int i = (size - 1); i > 0; i--)
            {
                buf[i] = buf[i - 1];
            }
            buf[0] = val;

            avg = 0.0f;
            for (int i = 0; i < count; i++)
            {
                avg += buf[i];
            }
            // Adding 2 then 4 with count 2 gives (4 + 2) / 2 = 3; slots not yet filled count as
            // zero.
            avg /= count;

            return avg;
        }
    }
}
