// Stand-in for the warehouse's SQL Server (not available here): speaks enough TDS 7.4 on loopback
// for System.Data.SqlClient - PRELOGIN without encryption, LOGIN7 for one login and database,
// SQLBatch and RPC sp_executesql - and hands the statements to SqlEngine.
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    public sealed class TdsServer : IDisposable
    {
        private const int PacketSize = 4096;
        private const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
        private static readonly byte[] ms_abytCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime ms_dtBase = new DateTime(1900, 1, 1);

        private readonly TcpListener m_tlListener;
        private readonly SqlEngine m_seEngine;
        private readonly string m_strDatabase, m_strLogin, m_strPassword;
        private readonly CancellationTokenSource m_ctsStop = new CancellationTokenSource();

        public TdsServer(int intPort, string strDatabase, string strLogin, string strPassword, SqlEngine seEngine)
        {
            m_strDatabase = strDatabase;
            m_strLogin = strLogin;
            m_strPassword = strPassword;
            m_seEngine = seEngine;
            // Listens on loopback only, unlike SQL Server, which listens on the machine's network
            // addresses.
            m_tlListener = new TcpListener(IPAddress.Loopback, intPort);
            m_tlListener.Start();
            Port = ((IPEndPoint)m_tlListener.LocalEndpoint).Port;
            _ = AcceptLoop();
        }

        /// <summary>The loopback port it listens on (a free one when started with port 0).</summary>
        public int Port { get; }

        public void Dispose()
        {
            m_ctsStop.Cancel();
            m_tlListener.Stop();
            m_seEngine.Dispose();
        }

        private async Task AcceptLoop()
        {
            while (!m_ctsStop.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await m_tlListener.AcceptTcpClientAsync(m_ctsStop.Token);
                }
                catch (Exception) when (m_ctsStop.IsCancellationRequested)
                {
                    return;
                }
                // All connections share the engine's single SQLite connection behind its lock, so
                // transaction statements from one connection affect the others. SQL Server keeps
                // each session apart.
                _ = Task.Run(() => Serve(client));
            }
        }

        private async Task Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    bool blnLoggedIn = false;
                    while (true)
                    {
                        (byte bytType, byte[] abytPayload) = await ReadMessage(stream);
                        if (abytPayload == null) return;

                        var writer = new TokenWriter();
                        switch (bytType)
                        {
                            case 0x12:
                                await WriteMessage(stream, PreLoginResponse());
                                continue;
                            case 0x10:
                                blnLoggedIn = Login(abytPayload, writer);
                                await WriteMessage(stream, writer.ToArray());
                                if (!blnLoggedIn) return;
                                continue;
                            case 0x01 when blnLoggedIn:
                                Batch(Encoding.Unicode.GetString(abytPayload, SkipHeaders(abytPayload), abytPayload.Length - SkipHeaders(abytPayload)), new Dictionary<string, object>(), writer, false);
                                break;
                            case 0x03 when blnLoggedIn:
                                Rpc(abytPayload, writer);
                                break;
                            // Any other message type closes the connection, such as an attention
                            // (cancel) or a transaction manager request. SQL Server answers both,
                            // so SqlCommand.Cancel and SqlConnection.BeginTransaction fail here.
                            default:
                                return;
                        }
                        await WriteMessage(stream, writer.ToArray());
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        #region Login

        /// <summary>
        /// This fixed answer goes back whatever the client's PRELOGIN asks for, so SqlClient gives
        /// up on a connection that requires encryption.
        /// </summary>
        private static byte[] PreLoginResponse()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, then the terminator.
            byte[][] options = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[] { 0, 0, 0, 0 }, new byte[] { 0 } };
            var ms = new MemoryStream();
            int intOffset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                ms.WriteByte((byte)i);
                ms.WriteByte((byte)(intOffset >> 8)); ms.WriteByte((byte)intOffset);
                ms.WriteByte((byte)(options[i].Length >> 8)); ms.WriteByte((byte)options[i].Length);
                intOffset += options[i].Length;
            }
            ms.WriteByte(0xFF);
            foreach (byte[] option in options) ms.Write(option);
            return ms.ToArray();
        }

        private bool Login(byte[] p, TokenWriter writer)
        {
            string Field(int intAt) => Encoding.Unicode.GetString(p, BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(intAt)), BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(intAt + 2)) * 2);

            int intPasswordAt = BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(44));
            byte[] abytPassword = p.AsSpan(intPasswordAt, BinaryPrimitives.ReadUInt16LittleEndian(p.AsSpan(46)) * 2).ToArray();
            for (int i = 0; i < abytPassword.Length; i++)
            {
                byte b = (byte)(abytPassword[i] ^ 0xA5);
                abytPassword[i] = (byte)((b >> 4) | (b << 4));
            }
            string strUser = Field(40), strDatabase = Field(68);

            if (strUser != m_strLogin || Encoding.Unicode.GetString(abytPassword) != m_strPassword)
            {
                writer.Error(18456, 14, "Login failed for user '" + strUser + "'.");
                writer.Done(0xFD, DoneError, 0, 0);
                return false;
            }
            if (strDatabase.Length > 0 && !string.Equals(strDatabase, m_strDatabase, StringComparison.OrdinalIgnoreCase))
            {
                writer.Error(4060, 11, "Cannot open database \"" + strDatabase + "\" requested by the login. The login failed.");
                writer.Done(0xFD, DoneError, 0, 0);
                return false;
            }

            // The reply always states TDS 7.4 with 4096-byte packets, whatever version and packet
            // size the client asked for. SQL Server negotiates both.
            writer.EnvChange(1, m_strDatabase, "master");
            writer.EnvChangeBytes(7, ms_abytCollation);
            writer.EnvChange(4, PacketSize.ToString(CultureInfo.InvariantCulture), PacketSize.ToString(CultureInfo.InvariantCulture));
            writer.LoginAck();
            writer.Done(0xFD, 0, 0, 0);
            return true;
        }

        #endregion

        #region Requests

        private static int SkipHeaders(byte[] p)
        {
            return (int)BinaryPrimitives.ReadUInt32LittleEndian(p);
        }

        private void Rpc(byte[] p, TokenWriter writer)
        {
            var reader = new ValueReader(p, SkipHeaders(p));
            // The procedure name or number is skipped, so every RPC runs as sp_executesql. The
            // first value is taken as the statement, and the second, the parameter declarations,
            // is never used.
            ushort usNameLength = reader.UInt16();
            if (usNameLength == 0xFFFF)
            {
                reader.UInt16();
            }
            else
            {
                reader.Skip(usNameLength * 2);
            }
            reader.UInt16();

            var values = new List<(string, object)>();
            while (!reader.AtEnd)
            {
                string strName = reader.BVarChar();
                // The default-value status bit (0x02) marks a parameter sent without a value. It is
                // left out, so a statement that uses it is refused, as SQL Server refuses it.
                bool blnSupplied = (reader.Byte() & 0x02) == 0;
                object oValue = reader.TypedValue();
                if (blnSupplied) values.Add((strName, oValue));
            }

            var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach ((string strName, object oValue) in values.Skip(2))
            {
                parameters[strName] = oValue;
            }
            Batch((string)values[0].Item2, parameters, writer, true);
        }

        private void Batch(string strSql, Dictionary<string, object> parameters, TokenWriter writer, bool blnProcedure)
        {
            byte bytDone = blnProcedure ? (byte)0xFF : (byte)0xFD;
            List<StatementResult> results;
            string strError = null;
            try
            {
                results = m_seEngine.Execute(strSql, parameters);
            }
            catch (SqlBatchException ex)
            {
                results = ex.Done;
                strError = ex.Message;
            }

            for (int i = 0; i < results.Count; i++)
            {
                StatementResult result = results[i];
                if (result.Columns != null)
                {
                    writer.ColumnMetadata(result.Columns);
                    foreach (object[] row in result.Rows) writer.Row(result.Columns, row);
                }
                bool blnLast = i == results.Count - 1 && strError == null && !blnProcedure;
                ushort usCommand = result.Verb switch { "SELECT" => 0xC1, "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };
                ushort usStatus = (ushort)((blnLast ? 0 : DoneMore) | (usCommand != 0 ? DoneCount : 0));
                writer.Done(bytDone, usStatus, usCommand, result.Count);
            }

            if (strError != null)
            {
                // Every engine failure is reported as error 50000, class 16, with the engine's
                // message rather than SQL Server's own error number.
                writer.Error(50000, 16, strError);
                writer.Done(bytDone, (ushort)(DoneError | (blnProcedure ? DoneMore : 0)), 0, 0);
            }
            if (blnProcedure)
            {
                // Only a return status goes back, and output parameters are never sent, while
                // sp_executesql returns their values.
                writer.ReturnStatus(strError == null ? 0 : -6);
                writer.Done(0xFE, strError == null ? (ushort)0 : DoneError, 0xE0, 0);
            }
            else if (results.Count == 0 && strError == null)
            {
                writer.Done(0xFD, 0, 0, 0);
            }
        }

        #endregion

        #region Packets

        private static async Task<(byte, byte[])> ReadMessage(Stream stream)
        {
            var payload = new MemoryStream();
            byte[] abytHeader = new byte[8];
            while (true)
            {
                if (!await ReadExactly(stream, abytHeader)) return (0, null);
                int intLength = BinaryPrimitives.ReadUInt16BigEndian(abytHeader.AsSpan(2));
                byte[] abytBody = new byte[intLength - 8];
                if (!await ReadExactly(stream, abytBody)) return (0, null);
                payload.Write(abytBody);
                if ((abytHeader[1] & 0x01) != 0) return (abytHeader[0], payload.ToArray());
            }
        }

        private static async Task<bool> ReadExactly(Stream stream, byte[] buffer)
        {
            int intRead = 0;
            while (intRead < buffer.Length)
            {
                int n = await stream.ReadAsync(buffer.AsMemory(intRead));
                if (n == 0) return false;
                intRead += n;
            }
            return true;
        }

        private static async Task WriteMessage(Stream stream, byte[] payload)
        {
            int intOffset = 0;
            byte bytPacketId = 1;
            do
            {
                int intChunk = Math.Min(PacketSize - 8, payload.Length - intOffset);
                bool blnLast = intOffset + intChunk >= payload.Length;
                byte[] packet = new byte[intChunk + 8];
                packet[0] = 0x04;
                packet[1] = blnLast ? (byte)0x01 : (byte)0x00;
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
                packet[6] = bytPacketId++;
                Array.Copy(payload, intOffset, packet, 8, intChunk);
                await stream.WriteAsync(packet);
                intOffset += intChunk;
            }
            while (intOffset < payload.Length);
            await stream.FlushAsync();
        }

        #endregion

        /// <summary>Reads the typed parameter values of an RPC request.</summary>
        private sealed class ValueReader
        {
            private readonly byte[] m_abytData;
            private int m_intAt;

            public ValueReader(byte[] abytData, int intAt)
            {
                m_abytData = abytData;
                m_intAt = intAt;
            }

            public bool AtEnd => m_intAt >= m_abytData.Length;

            public byte Byte() => m_abytData[m_intAt++];

            public void Skip(int n) => m_intAt += n;

            public ushort UInt16() { ushort v = BinaryPrimitives.ReadUInt16LittleEndian(m_abytData.AsSpan(m_intAt)); m_intAt += 2; return v; }

            public uint UInt32() { uint v = BinaryPrimitives.ReadUInt32LittleEndian(m_abytData.AsSpan(m_intAt)); m_intAt += 4; return v; }

            public ulong UInt64() { ulong v = BinaryPrimitives.ReadUInt64LittleEndian(m_abytData.AsSpan(m_intAt)); m_intAt += 8; return v; }

            public byte[] Bytes(int n) { byte[] v = m_abytData.AsSpan(m_intAt, n).ToArray(); m_intAt += n; return v; }

            public string BVarChar() => Encoding.Unicode.GetString(Bytes(Byte() * 2));

            public object TypedValue()
            {
                byte bytType = Byte();
                switch (bytType)
                {
                    case 0x26: // INTN
                    {
                        Byte();
                        byte n = Byte();
                        return n switch { 0 => null, 1 => (long)Byte(), 2 => (long)(short)UInt16(), 4 => (long)(int)UInt32(), _ => (long)UInt64() };
                    }
                    case 0x24: // GUIDN
                    {
                        Byte();
                        byte n = Byte();
                        return n == 0 ? null : new Guid(Bytes(16));
                    }
                    case 0x6C: // NUMERICN
                    {
                        Byte();
                        Byte();
                        byte bytScale = Byte();
                        byte n = Byte();
                        if (n == 0) return null;
                        bool blnPositive = Byte() == 1;
                        var biValue = new BigInteger(Bytes(n - 1), isUnsigned: true);
                        decimal decValue = (decimal)biValue / (decimal)BigInteger.Pow(10, bytScale);
                        return blnPositive ? decValue : -decValue;
                    }
                    case 0x6F: // DATETIMN
                    {
                        Byte();
                        byte n = Byte();
                        if (n == 0) return null;
                        if (n == 4) return ms_dtBase.AddDays(UInt16()).AddMinutes(UInt16());
                        int intDays = (int)UInt32();
                        uint uintTicks = UInt32();
                        return ms_dtBase.AddDays(intDays).AddMilliseconds(Math.Round(uintTicks * 10.0 / 3.0));
                    }
                    case 0xE7: // NVARCHAR
                    {
                        ushort usMax = UInt16();
                        Skip(5);
                        if (usMax == 0xFFFF)
                        {
                            byte[] plp = Plp();
                            return plp == null ? null : Encoding.Unicode.GetString(plp);
                        }
                        ushort n = UInt16();
                        return n == 0xFFFF ? null : Encoding.Unicode.GetString(Bytes(n));
                    }
                    case 0x63: // NTEXT: how SqlClient sends a parameter list over 4000 characters
                    {
                        UInt32();
                        Skip(5);
                        uint n = UInt32();
                        return n == 0xFFFFFFFF ? null : Encoding.Unicode.GetString(Bytes((int)n));
                    }
                    default:
                        // Other parameter types are refused, such as bit, float, varbinary or
                        // datetime2. Serve does not catch this exception, so the connection simply
                        // closes.
                        throw new NotSupportedException("Parameter type 0x" + bytType.ToString("X2") + " is not supported.");
                }
            }

            private byte[] Plp()
            {
                ulong ulLength = UInt64();
                if (ulLength == ulong.MaxValue) return null;
                var ms = new MemoryStream();
                for (uint n = UInt32(); n != 0; n = UInt32())
                {
                    ms.Write(Bytes((int)n));
                }
                return ms.ToArray();
            }
        }

        /// <summary>Builds the token stream of a reply.</summary>
        private sealed class TokenWriter
        {
            private readonly MemoryStream m_msData = new MemoryStream();

            public byte[] ToArray() => m_msData.ToArray();

            private void Byte(int v) => m_msData.WriteByte((byte)v);

            private void UInt16(int v) { Span<byte> s = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(s, (ushort)v); m_msData.Write(s); }

            private void Int32(int v) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(s, v); m_msData.Write(s); }

            private void UInt64(ulong v) { Span<byte> s = stackalloc byte[8]; BinaryPrimitives.WriteUInt64LittleEndian(s, v); m_msData.Write(s); }

            private void BVarChar(string v) { Byte(v.Length); m_msData.Write(Encoding.Unicode.GetBytes(v)); }

            private void UsVarChar(string v) { UInt16(v.Length); m_msData.Write(Encoding.Unicode.GetBytes(v)); }

            public void EnvChange(int intType, string strNew, string strOld)
            {
                Byte(0xE3);
                UInt16(3 + 2 * (strNew.Length + strOld.Length));
                Byte(intType);
                BVarChar(strNew);
                BVarChar(strOld);
            }

            public void EnvChangeBytes(int intType, byte[] abytNew)
            {
                Byte(0xE3);
                UInt16(3 + abytNew.Length);
                Byte(intType);
                Byte(abytNew.Length);
                m_msData.Write(abytNew);
                Byte(0);
            }

            public void LoginAck()
            {
                const string strName = "SQL Server stand-in";
                Byte(0xAD);
                UInt16(1 + 4 + 1 + strName.Length * 2 + 4);
                Byte(1);
                m_msData.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                BVarChar(strName);
                m_msData.Write(new byte[] { 16, 0, 0, 0 });
            }

            public void Error(int intNumber, int intClass, string strMessage)
            {
                Byte(0xAA);
                UInt16(4 + 1 + 1 + 2 + strMessage.Length * 2 + 1 + 1 + 4);
                Int32(intNumber);
                Byte(1);
                Byte(intClass);
                UsVarChar(strMessage);
                BVarChar("");
                BVarChar("");
                Int32(1);
            }

            public void Done(byte bytToken, ushort usStatus, ushort usCommand, long lngCount)
            {
                Byte(bytToken);
                UInt16(usStatus);
                UInt16(usCommand);
                UInt64((ulong)lngCount);
            }

            public void ReturnStatus(int intValue)
            {
                Byte(0x79);
                Int32(intValue);
            }

            public void ColumnMetadata(List<ResultColumn> columns)
            {
                Byte(0x81);
                UInt16(columns.Count);
                foreach (ResultColumn column in columns)
                {
                    Int32(0);
                    // Every column is flagged nullable with user type 0, and decimals always carry
                    // precision 38, whatever the table declares.
                    UInt16(0x0001);
                    switch (column.Kind)
                    {
                        case ColumnKind.Guid: Byte(0x24); Byte(16); break;
                        case ColumnKind.Int: Byte(0x26); Byte(4); break;
                        case ColumnKind.BigInt: Byte(0x26); Byte(8); break;
                        case ColumnKind.Bit: Byte(0x68); Byte(1); break;
                        case ColumnKind.Decimal: Byte(0x6A); Byte(17); Byte(38); Byte(column.Scale); break;
                        case ColumnKind.DateTime: Byte(0x6F); Byte(8); break;
                        case ColumnKind.Float: Byte(0x6D); Byte(8); break;
                        // Every text column goes out as nvarchar(max) with one fixed collation,
                        // whatever its declared length. So the client sees nvarchar(max) rather
                        // than the declared type.
                        default: Byte(0xE7); UInt16(0xFFFF); m_msData.Write(ms_abytCollation); break;
                    }
                    BVarChar(column.Name);
                }
            }

            public void Row(List<ResultColumn> columns, object[] row)
            {
                Byte(0xD1);
                for (int i = 0; i < columns.Count; i++)
                {
                    object oValue = row[i];
                    ResultColumn column = columns[i];
                    if (oValue == null)
                    {
                        if (column.Kind == ColumnKind.Text) UInt64(ulong.MaxValue); else Byte(0);
                        continue;
                    }
                    switch (column.Kind)
                    {
                        case ColumnKind.Guid:
                            Byte(16);
                            m_msData.Write(Guid.Parse(Convert.ToString(oValue, CultureInfo.InvariantCulture)).ToByteArray());
                            break;
                        case ColumnKind.Int:
                            Byte(4);
                            Int32(Convert.ToInt32(oValue, CultureInfo.InvariantCulture));
                            break;
                        case ColumnKind.BigInt:
                            Byte(8);
                            UInt64((ulong)Convert.ToInt64(oValue, CultureInfo.InvariantCulture));
                            break;
                        case ColumnKind.Bit:
                            Byte(1);
                            Byte(Convert.ToInt64(oValue, CultureInfo.InvariantCulture) != 0 ? 1 : 0);
                            break;
                        case ColumnKind.Decimal:
                        {
                            decimal decValue = Convert.ToDecimal(oValue, CultureInfo.InvariantCulture);
                            var biValue = new BigInteger(decimal.Round(Math.Abs(decValue) * (decimal)Math.Pow(10, column.Scale)));
                            byte[] abytMagnitude = new byte[16];
                            biValue.TryWriteBytes(abytMagnitude, out _, isUnsigned: true);
                            Byte(17);
                            Byte(decValue < 0 ? 0 : 1);
                            m_msData.Write(abytMagnitude);
                            break;
                        }
                        case ColumnKind.DateTime:
                        {
                            DateTime dtValue = DateTime.Parse(Convert.ToString(oValue, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                            Byte(8);
                            Int32((dtValue.Date - ms_dtBase).Days);
                            Int32((int)Math.Round(dtValue.TimeOfDay.TotalMilliseconds * 0.3));
                            break;
                        }
                        case ColumnKind.Float:
                            Byte(8);
                            m_msData.Write(BitConverter.GetBytes(Convert.ToDouble(oValue, CultureInfo.InvariantCulture)));
                            break;
                        default:
                        {
                            byte[] abytText = Encoding.Unicode.GetBytes(Convert.ToString(oValue, CultureInfo.InvariantCulture));
                            UInt64((ulong)abytText.Length);
                            if (abytText.Length > 0)
                            {
                                Int32(abytText.Length);
                                m_msData.Write(abytText);
                            }
                            Int32(0);
                            break;
                        }
                    }
                }
            }
        }
    }
}
