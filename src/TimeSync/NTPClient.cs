/*
 * Queries one SNTP server over UDP port 123 and works out the clock offset and round-trip delay
 * from four timestamps. It can also set the system clock through SetSystemTime. Connect does the
 * exchange. ReadTimestamp and WriteTimestamp convert between DateTime and the big-endian 32.32 NTP
 * format counted from 1900. ToString reports the last results, which are zero before any Connect.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace TimeSync
{
    /// <summary>
    /// SNTP 클라이언트: 서버(UDP 123)에 한 번 묻고 시계 오차와 왕복 지연을 구한다.
    /// </summary>
    public class NTPClient
    {
        [DllImport("kernel32.dll")]
        internal static extern bool SetSystemTime(ref SYSTEMTIME lpSystemTime);

        /// <summary>
        /// Field order matches the Win32 SYSTEMTIME layout that SetSystemTime reads, and the values
        /// are UTC.
        /// </summary>
        internal struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        }

        static readonly DateTime m_dtEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        string m_strHost;
        TimeSpan m_tsOffset;
        TimeSpan m_tsDelay;

        public NTPClient(string strHost)
        {
            m_strHost = strHost;
        }

        /// <summary>
        /// 서버에 시간을 묻는다. bUpdateSystemTime이면 시스템 시간을 맞춘다. 올바른 응답이 없으면 예외.
        /// </summary>
        public void Connect(bool bUpdateSystemTime)
        {
            byte[] arrRequest = new byte[48];
            arrRequest[0] = 0x1B; // LI 0, 버전 3, 모드 3 (클라이언트)

            using (UdpClient udp = new UdpClient())
            {
                // Without a reply within 5 seconds, Receive throws a SocketException out of
                // Connect.
                udp.Client.ReceiveTimeout = 5000;
                udp.Connect(m_strHost, 123);

                DateTime dtT1 = DateTime.UtcNow;
                WriteTimestamp(arrRequest, 40, dtT1);
                udp.Send(arrRequest, arrRequest.Length);

                IPEndPoint remote = null;
                byte[] arrReply = udp.Receive(ref remote);
                DateTime dtT4 = DateTime.UtcNow;

                // A reply is accepted only if it is at least 48 bytes, its low three bits give
                // mode 4 (server), and its originate timestamp echoes our transmit one. Both sides
                // are compared after ReadTimestamp, so conversion rounding cancels out.
                if (arrReply.Length < 48 || (arrReply[0] & 0x07) != 4 || ReadTimestamp(arrReply, 24) != ReadTimestamp(arrRequest, 40))
                    throw new Exception("Invalid NTP reply from " + m_strHost);

                DateTime dtT2 = ReadTimestamp(arrReply, 32);
                DateTime dtT3 = ReadTimestamp(arrReply, 40);
                // T1 = sent, T2 = server received, T3 = server sent, T4 = received. Example: T1
                // 10.000 s, T2 10.600, T3 10.602, T4 10.010 give offset (0.600 + 0.592) / 2 =
                // 0.596 s and delay 0.010 - 0.002 = 0.008 s.
                m_tsOffset = TimeSpan.FromTicks(((dtT2 - dtT1) + (dtT3 - dtT4)).Ticks / 2);
                m_tsDelay = (dtT4 - dtT1) - (dtT3 - dtT2);
            }

            if (bUpdateSystemTime)
            {
                // The offset is applied to a fresh clock reading taken after the exchange.
                DateTime dtNow = DateTime.UtcNow + m_tsOffset;
                SYSTEMTIME st = new SYSTEMTIME();
                st.wYear = (ushort)dtNow.Year;
                st.wMonth = (ushort)dtNow.Month;
                st.wDayOfWeek = (ushort)dtNow.DayOfWeek;
                st.wDay = (ushort)dtNow.Day;
                st.wHour = (ushort)dtNow.Hour;
                st.wMinute = (ushort)dtNow.Minute;
                st.wSecond = (ushort)dtNow.Second;
                st.wMilliseconds = (ushort)dtNow.Millisecond;
                if (!SetSystemTime(ref st))
                    throw new Exception("SetSystemTime Fail!");
            }
        }

        static DateTime ReadTimestamp(byte[] arrData, int nOffset)
        {
            ulong lSeconds = ((ulong)arrData[nOffset] << 24) | ((ulong)arrData[nOffset + 1] << 16) | ((ulong)arrData[nOffset + 2] << 8) | arrData[nOffset + 3];
            ulong lFraction = ((ulong)arrData[nOffset + 4] << 24) | ((ulong)arrData[nOffset + 5] << 16) | ((ulong)arrData[nOffset + 6] << 8) | arrData[nOffset + 7];
            // The upper 4 bytes are whole seconds and the lower 4 a binary fraction. Example:
            // fraction 0x80000000 gives 2^31 * 10^7 >> 32 = 5,000,000 ticks, half a second.
            // Neither product can overflow ulong.
            return m_dtEpoch.AddTicks((long)(lSeconds * TimeSpan.TicksPerSecond + (lFraction * TimeSpan.TicksPerSecond >> 32)));
        }

        static void WriteTimestamp(byte[] arrData, int nOffset, DateTime dtTime)
        {
            ulong lTicks = (ulong)(dtTime - m_dtEpoch).Ticks;
            ulong lSeconds = lTicks / TimeSpan.TicksPerSecond;
            // The inverse of ReadTimestamp: 5,000,000 ticks become (5,000,000 << 32) / 10,000,000
            // = 0x80000000, and bytes are written most significant first.
            ulong lFraction = ((lTicks % TimeSpan.TicksPerSecond) << 32) / TimeSpan.TicksPerSecond;
            for (int i = 0; i < 4; i++)
            {
                arrData[nOffset + i] = (byte)(lSeconds >> (24 - i * 8));
                arrData[nOffset + 4 + i] = (byte)(lFraction >> (24 - i * 8));
            }
        }

        public override string ToString()
        {
            return "NTP server: " + m_strHost + ", offset: " + m_tsOffset.TotalMilliseconds + " ms, delay: " + m_tsDelay.TotalMilliseconds + " ms\r\n";
        }
    }
}
