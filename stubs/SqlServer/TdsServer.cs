/*
 * Stand-in for Microsoft SQL Server (which can't be had here): a small TDS 7.4 server on
 * 127.0.0.1 that answers what this library's SqlClient code sends, no more. It answers the
 * pre-login without encryption, checks SQL logins against its own state, and runs SQL batches
 * and RPC calls through SqlEngine, sending result sets, row counts and errors back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
	public class TdsServer
	{
		private const byte PacketSqlBatch = 0x01;
		private const byte PacketRpc = 0x03;
		private const byte PacketReply = 0x04;
		private const byte PacketLogin7 = 0x10;
		private const byte PacketPreLogin = 0x12;

		private const ushort DoneMore = 0x0001;
		private const ushort DoneError = 0x0002;
		private const ushort DoneCount = 0x0010;

		private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

		private readonly TcpListener _listener;
		private readonly SqlEngine _engine;
		private Thread _acceptThread;

		public TdsServer(int port, string dataFolder, string saPassword)
		{
			_listener = new TcpListener(IPAddress.Loopback, port);
			_engine = new SqlEngine(dataFolder, saPassword);
		}

		public int Port
		{
			get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
		}

		public void Start()
		{
			_listener.Start();
			_acceptThread = new Thread(Accept);
			_acceptThread.IsBackground = true;
			_acceptThread.Start();
		}

		public void Stop()
		{
			_listener.Stop();
		}

		private void Accept()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = _listener.AcceptTcpClient();
				}
				catch (SocketException)
				{
					return;
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				Thread session = new Thread(delegate() { Serve(client); });
				session.IsBackground = true;
				session.Start();
			}
		}

		private void Serve(TcpClient client)
		{
			using (client)
			{
				NetworkStream stream = client.GetStream();
				Session session = new Session();
				try
				{
					byte type;
					byte[] message;
					while ((message = ReadMessage(stream, out type)) != null)
					{
						byte[] reply = Answer(session, type, message);
						if (reply != null)
							WriteMessage(stream, reply, session.PacketSize);
					}
				}
				catch (IOException)
				{
				}
			}
		}

		private class Session
		{
			public string Login;
			public string Database;
			public int PacketSize = 4096;
		}

		private byte[] Answer(Session session, byte type, byte[] message)
		{
			switch (type)
			{
				case PacketPreLogin:
					return PreLoginReply();
				case PacketLogin7:
					return Login(session, message);
				case PacketSqlBatch:
					return Run(delegate { return _engine.ExecuteBatch(session.Login, session.Database, ReadBatch(message)); }, false);
				case PacketRpc:
					return Run(delegate { return ExecuteRpc(session, message); }, true);
				default:
					// Packet types other than pre-login, LOGIN7, SQL batch and RPC get no reply
					// here, whereas SQL Server answers an attention (cancel) packet with a DONE
					// token carrying the attention bit.
					return null;
			}
		}

		private static byte[] ReadMessage(Stream stream, out byte type)
		{
			MemoryStream message = new MemoryStream();
			type = 0;
			while (true)
			{
				byte[] header = ReadFully(stream, 8);
				if (header == null)
					return null;
				type = header[0];
				int length = (header[2] << 8) | header[3];
				byte[] body = ReadFully(stream, length - 8);
				if (body == null)
					return null;
				message.Write(body, 0, body.Length);
				if ((header[1] & 0x01) != 0)
					return message.ToArray();
			}
		}

		private static byte[] ReadFully(Stream stream, int count)
		{
			byte[] buffer = new byte[count];
			int read = 0;
			while (read < count)
			{
				int n = stream.Read(buffer, read, count - read);
				if (n == 0)
					return null;
				read += n;
			}
			return buffer;
		}

		private static void WriteMessage(Stream stream, byte[] data, int packetSize)
		{
			int offset = 0;
			byte packetId = 1;
			do
			{
				int length = Math.Min(packetSize - 8, data.Length - offset);
				bool last = offset + length >= data.Length;
				byte[] packet = new byte[length + 8];
				packet[0] = PacketReply;
				packet[1] = (byte)(last ? 0x01 : 0x00);
				packet[2] = (byte)((length + 8) >> 8);
				packet[3] = (byte)(length + 8);
				packet[6] = packetId++;
				Array.Copy(data, offset, packet, 8, length);
				stream.Write(packet, 0, packet.Length);
				offset += length;
			}
			while (offset < data.Length);
			stream.Flush();
		}

		private static byte[] PreLoginReply()
		{
			// VERSION, ENCRYPTION (not supported, so nothing is encrypted), INSTOPT, THREADID, MARS.
			byte[][] options = {
				new byte[] { 11, 0, 0x07, 0xD0, 0, 0 },
				new byte[] { 0x02 },
				new byte[] { 0 },
				new byte[0],
				new byte[] { 0 } };
			MemoryStream reply = new MemoryStream();
			int offset = options.Length * 5 + 1;
			for (int i = 0; i < options.Length; i++)
			{
				reply.WriteByte((byte)i);
				reply.WriteByte((byte)(offset >> 8));
				reply.WriteByte((byte)offset);
				reply.WriteByte(0);
				reply.WriteByte((byte)options[i].Length);
				offset += options[i].Length;
			}
			reply.WriteByte(0xFF);
			foreach (byte[] option in options)
				reply.Write(option, 0, option.Length);
			return reply.ToArray();
		}

		private byte[] Login(Session session, byte[] login)
		{
			int packetSize = BitConverter.ToInt32(login, 8);
			string user = LoginString(login, 40, false);
			string password = LoginString(login, 44, true);
			string database = LoginString(login, 68, false);
			if (database.Length == 0)
				database = "master";

			TokenWriter reply = new TokenWriter();
			if (!_engine.CheckLogin(user, password))
			{
				reply.Error(18456, 14, "Login failed for user '" + user + "'.");
				reply.Done(0xFD, DoneError, 0);
				return reply.ToArray();
			}
			if (!_engine.DatabaseExists(database))
			{
				reply.Error(4060, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
				reply.Done(0xFD, DoneError, 0);
				return reply.ToArray();
			}

			session.Login = user;
			session.Database = database;
			if (packetSize >= 512 && packetSize <= 32767)
				session.PacketSize = packetSize;

			reply.EnvChange(1, database, "master");
			reply.EnvChangeBytes(7, Collation);
			reply.EnvChange(4, session.PacketSize.ToString(), "4096");
			reply.LoginAck();
			reply.Done(0xFD, 0, 0);
			return reply.ToArray();
		}

		private static string LoginString(byte[] login, int position, bool password)
		{
			int offset = BitConverter.ToUInt16(login, position);
			int length = BitConverter.ToUInt16(login, position + 2) * 2;
			byte[] bytes = new byte[length];
			Array.Copy(login, offset, bytes, 0, length);
			if (password)
			{
				// The client swaps the nibbles of each byte and XORs it with 0xA5.
				for (int i = 0; i < bytes.Length; i++)
				{
					int b = bytes[i] ^ 0xA5;
					bytes[i] = (byte)(((b << 4) | (b >> 4)) & 0xFF);
				}
			}
			return Encoding.Unicode.GetString(bytes);
		}

		private static int SkipAllHeaders(byte[] message)
		{
			return BitConverter.ToInt32(message, 0);
		}

		private static string ReadBatch(byte[] message)
		{
			int start = SkipAllHeaders(message);
			return Encoding.Unicode.GetString(message, start, message.Length - start);
		}

		private delegate List<SqlEngine.Result> Execution();

		private static byte[] Run(Execution execution, bool rpc)
		{
			TokenWriter reply = new TokenWriter();
			List<SqlEngine.Result> results;
			try
			{
				results = execution();
			}
			catch (SqlEngine.SqlError error)
			{
				reply.Error(error.Number, error.Class, error.Message);
				if (rpc)
					reply.ReturnStatus(-6);
				reply.Done(rpc ? (byte)0xFE : (byte)0xFD, DoneError, 0);
				return reply.ToArray();
			}

			for (int i = 0; i < results.Count; i++)
			{
				SqlEngine.Result result = results[i];
				bool last = i == results.Count - 1 && !rpc;
				if (result.Columns != null)
					reply.ResultSet(result);
				reply.Done(rpc ? (byte)0xFF : (byte)0xFD, (ushort)(DoneCount | (last ? 0 : DoneMore)), result.Columns != null ? 0xC1 : 0xC3, result.RowCount);
			}
			if (rpc)
			{
				reply.ReturnStatus(0);
				reply.Done(0xFE, 0, 0);
			}
			else if (results.Count == 0)
			{
				reply.Done(0xFD, 0, 0);
			}
			return reply.ToArray();
		}

		private List<SqlEngine.Result> ExecuteRpc(Session session, byte[] message)
		{
			RpcReader reader = new RpcReader(message, SkipAllHeaders(message));
			string procedure = reader.ReadProcedure();
			List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
			while (!reader.AtEnd)
				parameters.Add(reader.ReadParameter());

			if (procedure == "sp_executesql")
			{
				string statement = (string)parameters[0].Value;
				// The second sp_executesql parameter, the declaration string, is dropped without
				// being read, so each value keeps only the TDS type it arrived with; SQL Server
				// instead binds the values to the types that declaration names.
				parameters.RemoveRange(0, Math.Min(2, parameters.Count));
				return _engine.ExecuteBatch(session.Login, session.Database, statement, parameters);
			}
			return _engine.ExecuteProcedure(session.Login, session.Database, procedure, parameters);
		}

		/// <summary>Reads the procedure and the typed parameters of an RPC request.</summary>
		private class RpcReader
		{
			private readonly byte[] _data;
			private int _position;

			public RpcReader(byte[] data, int position)
			{
				_data = data;
				_position = position;
			}

			public bool AtEnd
			{
				get { return _position >= _data.Length; }
			}

			private byte Byte() { return _data[_position++]; }
			private ushort UShort() { ushort v = BitConverter.ToUInt16(_data, _position); _position += 2; return v; }

			private byte[] Bytes(int count)
			{
				byte[] bytes = new byte[count];
				Array.Copy(_data, _position, bytes, 0, count);
				_position += count;
				return bytes;
			}

			private string Chars(int count)
			{
				return Encoding.Unicode.GetString(Bytes(count * 2));
			}

			public string ReadProcedure()
			{
				ushort length = UShort();
				string name;
				if (length == 0xFFFF)
				{
					ushort id = UShort();
					// Only well-known procedure id 10 gets its name here; any other id becomes
					// "proc" plus the number rather than the system procedure SQL Server runs for
					// that id.
					name = id == 10 ? "sp_executesql" : "proc" + id;
				}
				else
				{
					name = Chars(length);
				}
				UShort(); // option flags
				return name;
			}

			public KeyValuePair<string, object> ReadParameter()
			{
				string name = Chars(Byte());
				Byte(); // status
				byte type = Byte();
				object value;
				switch (type)
				{
					case 0x26: // INTN
					case 0x68: // BITN
					case 0x6D: // FLTN
					case 0x6F: // DATETIMN
						Byte();
						value = FixedValue(type, Bytes(Byte()));
						break;
					case 0xE7: // NVARCHAR
					{
						ushort max = UShort();
						Bytes(5); // collation
						byte[] bytes = max == 0xFFFF ? Plp() : Sized();
						value = bytes == null ? (object)DBNull.Value : Encoding.Unicode.GetString(bytes);
						break;
					}
					default:
						// Only INTN, BITN, FLTN, DATETIMN and NVARCHAR parameters are read; SQL
						// Server accepts parameters of every TDS data type.
						throw new SqlEngine.SqlError(8016, 16, "The stand-in does not read parameters of TDS type 0x" + type.ToString("X2") + ".");
				}
				return new KeyValuePair<string, object>(name, value);
			}

			private byte[] Sized()
			{
				ushort length = UShort();
				return length == 0xFFFF ? null : Bytes(length);
			}

			private byte[] Plp()
			{
				ulong total = BitConverter.ToUInt64(_data, _position);
				_position += 8;
				if (total == ulong.MaxValue)
					return null;
				MemoryStream bytes = new MemoryStream();
				int chunk;
				while ((chunk = BitConverter.ToInt32(_data, _position)) != 0)
				{
					_position += 4;
					bytes.Write(Bytes(chunk), 0, chunk);
				}
				_position += 4;
				return bytes.ToArray();
			}

			private static object FixedValue(byte type, byte[] bytes)
			{
				if (bytes.Length == 0)
					return DBNull.Value;
				switch (type)
				{
					case 0x26:
						return bytes.Length == 8 ? BitConverter.ToInt64(bytes, 0) : bytes.Length == 4 ? BitConverter.ToInt32(bytes, 0)
							: bytes.Length == 2 ? BitConverter.ToInt16(bytes, 0) : (object)bytes[0];
					case 0x68:
						return bytes[0] != 0;
					case 0x6D:
						return bytes.Length == 8 ? BitConverter.ToDouble(bytes, 0) : BitConverter.ToSingle(bytes, 0);
					default:
						return bytes.Length == 8
							? new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(bytes, 0)).AddMilliseconds(BitConverter.ToUInt32(bytes, 4) * 10.0 / 3)
							: new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(bytes, 0)).AddMinutes(BitConverter.ToUInt16(bytes, 2));
				}
			}
		}

		/// <summary>Builds the tokens of a reply.</summary>
		private class TokenWriter
		{
			private readonly MemoryStream _data = new MemoryStream();

			public byte[] ToArray()
			{
				return _data.ToArray();
			}

			private void Byte(int value) { _data.WriteByte((byte)value); }
			private void UShort(int value) { Byte(value); Byte(value >> 8); }
			private void Int(int value) { UShort(value); UShort(value >> 16); }
			private void Bytes(byte[] bytes) { _data.Write(bytes, 0, bytes.Length); }

			private void BVarChar(string text)
			{
				Byte(text.Length);
				Bytes(Encoding.Unicode.GetBytes(text));
			}

			public void EnvChange(int type, string newValue, string oldValue)
			{
				Byte(0xE3);
				UShort(3 + 2 * (newValue.Length + oldValue.Length));
				Byte(type);
				BVarChar(newValue);
				BVarChar(oldValue);
			}

			public void EnvChangeBytes(int type, byte[] newValue)
			{
				Byte(0xE3);
				UShort(3 + newValue.Length);
				Byte(type);
				Byte(newValue.Length);
				Bytes(newValue);
				Byte(0);
			}

			public void LoginAck()
			{
				const string name = "Beldavia SQL Server stand-in";
				Byte(0xAD);
				UShort(1 + 4 + 1 + 2 * name.Length + 4);
				Byte(1);
				Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
				BVarChar(name);
				Bytes(new byte[] { 11, 0, 0x07, 0xD0 });
			}

			public void Error(int number, byte severity, string message)
			{
				const string server = "stand-in";
				Byte(0xAA);
				UShort(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 4);
				Int(number);
				Byte(1);
				Byte(severity);
				UShort(message.Length);
				Bytes(Encoding.Unicode.GetBytes(message));
				BVarChar(server);
				BVarChar("");
				// The line number is always sent as 1, whereas SQL Server reports the line of the
				// batch or procedure where the error was raised.
				Int(1);
			}

			public void ReturnStatus(int status)
			{
				Byte(0x79);
				Int(status);
			}

			public void Done(byte token, ushort status, long rowCount)
			{
				Done(token, status, 0xC1, rowCount);
			}

			/// <param name="command">0xC1 for a SELECT; the client counts rows affected for the others.</param>
			public void Done(byte token, ushort status, int command, long rowCount)
			{
				Byte(token);
				UShort(status);
				UShort(command);
				Bytes(BitConverter.GetBytes(rowCount));
			}

			public void ResultSet(SqlEngine.Result result)
			{
				Byte(0x81);
				UShort(result.Columns.Length);
				for (int i = 0; i < result.Columns.Length; i++)
				{
					Int(0);
					UShort(0x0001);
					switch (result.Types[i])
					{
						case SqlEngine.ColumnType.Int:
						case SqlEngine.ColumnType.BigInt:
							Byte(0x26);
							Byte(result.Types[i] == SqlEngine.ColumnType.Int ? 4 : 8);
							break;
						case SqlEngine.ColumnType.Bit:
							Byte(0x68);
							Byte(1);
							break;
						case SqlEngine.ColumnType.Float:
							Byte(0x6D);
							Byte(8);
							break;
						case SqlEngine.ColumnType.DateTime:
							Byte(0x6F);
							Byte(8);
							break;
						default:
							Byte(0xE7);
							UShort(0xFFFF);
							Bytes(Collation);
							break;
					}
					BVarChar(result.Columns[i]);
				}

				foreach (object[] row in result.Rows)
				{
					Byte(0xD1);
					for (int i = 0; i < row.Length; i++)
						Value(result.Types[i], row[i]);
				}
			}

			private void Value(SqlEngine.ColumnType type, object value)
			{
				bool isNull = value == null || value is DBNull;
				switch (type)
				{
					case SqlEngine.ColumnType.Int:
						Byte(isNull ? 0 : 4);
						if (!isNull) Int(Convert.ToInt32(value));
						break;
					case SqlEngine.ColumnType.BigInt:
						Byte(isNull ? 0 : 8);
						if (!isNull) Bytes(BitConverter.GetBytes(Convert.ToInt64(value)));
						break;
					case SqlEngine.ColumnType.Bit:
						Byte(isNull ? 0 : 1);
						if (!isNull) Byte(Convert.ToBoolean(value) ? 1 : 0);
						break;
					case SqlEngine.ColumnType.Float:
						Byte(isNull ? 0 : 8);
						if (!isNull) Bytes(BitConverter.GetBytes(Convert.ToDouble(value)));
						break;
					case SqlEngine.ColumnType.DateTime:
						Byte(isNull ? 0 : 8);
						if (!isNull)
						{
							DateTime date = Convert.ToDateTime(value);
							Int((date.Date - new DateTime(1900, 1, 1)).Days);
							Int((int)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
						}
						break;
					default:
						if (isNull)
						{
							Bytes(BitConverter.GetBytes(ulong.MaxValue));
							break;
						}
						byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value));
						Bytes(BitConverter.GetBytes((ulong)text.Length));
						if (text.Length > 0)
						{
							Int(text.Length);
							Bytes(text);
						}
						Int(0);
						break;
				}
			}
		}
	}
}
