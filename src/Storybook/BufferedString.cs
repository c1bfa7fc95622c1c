/*
 * Builds text in a fixed-size char array so that repeated formatting does not allocate new
 * strings. Each Append method writes at the current length and returns the new length. ClearBuffer
 * only rewinds the length, so StringBuffer is meaningful only up to Length. The buffer never
 * grows, and writing past its end throws IndexOutOfRangeException.
 */
using UnityEngine;

namespace Storybook
{
    public class BufferedString
    {
        private char[] m_textBuffer;

        private int m_index;

        public BufferedString()
        {
            m_textBuffer = new char[100];
        }

        public BufferedString(int size)
        {
            m_textBuffer = new char[size];
        }

        public char[] StringBuffer
        {
            get
            {
                return m_textBuffer;
            }
        }

        public int Length
        {
            get
            {
                return m_index;
            }
        }

        public void ClearBuffer()
        {
            m_index = 0;
        }

        /// <summary>
        /// Digits are written least significant first, followed by the sign, and the run is then
        /// reversed in place. For -42 the buffer first holds "24-", which is reversed to "-42", and
        /// the length grows by 3.
        /// </summary>
        public int AppendInt(int val)
        {
            int offset = m_index;

            // Zero is handled on its own because the digit loop would write nothing for it.
            if (val == 0)
            {
                m_textBuffer[offset] = '0';
                return ++m_index;
            }
            else
            {
                int length = 0;
                bool sign = false;
                if (val < 0)
                {
                    sign = true;
                    val = Mathf.Abs(val);
                }
                int t = 0;
                while (val != 0)
                {
                    t = val % 10;
                    m_textBuffer[length + offset] = (char)('0' + t);
                    val /= 10;
                    length++;
                }
                if (sign == true)
                {
                    m_textBuffer[length + offset] = '-';
                    length++;
                }
                int mid = length / 2;
                char tmp;
                for (int i = 0; i < mid; i++)
                {
                    tmp = m_textBuffer[i + offset];
                    m_textBuffer[i + offset] = m_textBuffer[length + offset - i - 1];
                    m_textBuffer[length + offset - i - 1] = tmp;
                }
                m_index += length;
            }

            return m_index;
        }

        public int AppendString(string str)
        {
            int sizeOfStr = str.Length;

            for (int i = 0; i < sizeOfStr; i++)
            {
                m_textBuffer[m_index + i] = str[i];
            }

            m_index += sizeOfStr;
            return m_index;
        }

        public int AppendChar(char ch)
        {
            m_textBuffer[m_index] = ch;
            return ++m_index;
        }
    }
}
