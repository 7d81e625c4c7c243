using System;
namespace CoH2ReplayTools.Parser
{
   
    /// <summary>
    /// One recorded command, decoded from its raw bytes: type at byte 0, queue flag in the high bit
    /// of byte 1, player at byte 3, then 16-bit index, category and object id at bytes 4, 6 and 8.
    /// </summary>
    public class Command
    {
        #region public properties

        /// <summary>
        /// Gets the Command tick count (8 tics per second)
        /// </summary>
        public uint tick { get; protected set; }
        public uint localIndex { get; protected set; }
        public byte[] data { get; protected set; }

        /// <summary>
        /// Gets the type of the command
        /// </summary>
        public CommandType type { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this command was queued for later execution.
        /// </summary>
        /// <value>
        ///   <c>true</c> if queued; otherwise, <c>false</c>.
        /// </value>
        public bool queued { get; protected set; }

        /// <summary>
        /// Gets the player id.
        /// </summary>
        /// <value>
        /// The player id.
        /// </value>
        public Byte playerId { get; protected set; }

        /// <summary>
        /// Gets the index of the command.
        /// </summary>
        /// <value>
        /// The index of the command.
        /// </value>
        public ushort index { get; protected set; }

        /// <summary>
        /// Gets the category of the command.
        /// </summary>
        /// <value>
        /// The category of the command.
        /// </value>
        public ushort category { get; protected set; }

        /// <summary>
        /// Gets the object id.
        /// </summary>
        /// <value>
        /// The object id.
        /// </value>
        public ushort objectId { get; protected set; }

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public ushort id { get; protected set; }

        /// <summary>
        /// Gets the time stamp.
        /// </summary>
        /// <value>
        /// The time stamp.
        /// </value>
        public TimeSpan timeStamp { get; protected set; }

        /// <summary>
        /// indicates if coordinates are set
        /// </summary>
        /// <value>
        /// The has location.
        /// </value>
        public bool hasLocation { get; protected set; }

        /// <summary>
        /// The x.
        /// </summary>
        public float X { get; protected set; }

        /// <summary>
        /// The Y.
        /// </summary>
        public float Y { get; protected set; }

        /// <summary>
        /// The z.
        /// </summary>
        public float Z { get; protected set; }

        /// <summary>
        /// The faction.
        /// </summary>
        public Faction faction { get; set; }

        /// <summary>
        /// Gets the text representation of this command.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string text
        {
            // Only the seven types with a blueprint group resolve to a name; every other type
            // yields an empty string. BluePrints.load must have run first, or find throws.
            get {
                switch (type)
                {
                    case CommandType.CMD_BuildSquad:
                    case CommandType.CMD_Upgrade:
                    case CommandType.SCMD_Upgrade:
                    case CommandType.SCMD_Ability:
                    case CommandType.PCMD_ConstructStructure:
                    case CommandType.PCMD_Ability:
                    case CommandType.PCMD_SetCommander: 
                        return BluePrints.find(type, id).ToString();
                }

                return string.Empty;
            } 
        }

        /// <summary>
        /// Gets the text representation for the comand type
        /// </summary>
        /// <value>
        /// The type of the text.
        /// </value>
        public string typeText
        {
            get
            {
                return type.ToString();
            }
        } 
        #endregion

        /// <summary>
        /// data needs at least ten bytes, or reading objectId at byte 8 throws.
        /// </summary>
        public Command(uint tick, uint index, byte[] data) : this()
        {
            // own the data 
            this.tick = tick;
            this.localIndex = index;
            this.data = data;

            // additional parsing
            this.type = (CommandType)data[0];
            this.queued = (data[1] & 0x80) == 0x80;
            this.playerId = data[3];
            this.index = BitConverter.ToUInt16(data, 4);
            this.category = BitConverter.ToUInt16(data, 6);
            // Eight ticks per second and 1e7 TimeSpan ticks per second, computed in double so
            // fractions survive: tick 1003 gives 125.375 s.
            this.timeStamp = new TimeSpan((long) (1E+7 * tick / 8));
            this.objectId = BitConverter.ToUInt16(data, 8);
            // Both helpers read type, category and data, so they must run after those are set.
            this.setCommandId();
            this.setLocation();
        }

        public Command()
        {
           
        }

        #region private members
        /// <summary>
        /// Sets the command id from data.
        /// </summary>
        private void setCommandId()
        {
            // The low nibble of category picks where the id sits: 0 gives offset 12, otherwise
            // 4*c+9, so c=1 gives 13 and c=15 gives 69.
            ushort c = (ushort) (this.category & 0x0F);
            ushort offset = (ushort) (c == 0 ? 12 : 4 * c + 9);

            this.id = this.toUInt16(offset);          
            // An id of 0xc3 is reported as 314. An SCMD_Ability id above 2000 also becomes 314,
            // which includes the 0xFFFF returned for data too short to hold an id.
            this.id = (ushort)( this.id == 0xc3 ? 314 : this.id);

            if (this.id > 2000 && this.type == CommandType.SCMD_Ability) 
                 this.id = 314; 
        }

        /// <summary>
        /// Sets the destination location.
        /// </summary>
        private void setLocation()
        {
            // Zero means no location. Each candidate offset is one past a 0x02 marker byte, and
            // the first marker that validates wins.
            int offset = 0;

            switch (type)
            {
                case CommandType.SCMD_Move:
                    if (validateLocation(12))
                        offset = 13;
                    else if(validateLocation(16)) 
                        offset = 17;
                    break;

                case CommandType.CMD_RallyPoint:
                case CommandType.CMD_UnloadSquads:
                    if (validateLocation(12))
                        offset = 13;
                    break;

                case CommandType.SCMD_AttackMove:
                    if (validateLocation(12))
                        offset = 13;
                    else if (validateLocation(16))
                        offset = 17;
                    break;

                case CommandType.SCMD_PlaceCharge:
                    if (validateLocation(12))
                        offset = 13;
                    break;

                case CommandType.SCMD_Unload:
                    if (validateLocation(12))
                        offset = 13;
                    else if (validateLocation(17))
                        offset = 18;
                    break;

                case CommandType.SCMD_Ability:
                    if(validateLocation(17))
                        offset = 18;
                    break;
            }

            this.hasLocation = offset > 0;
            if (this.hasLocation)
            {
                // Three consecutive little-endian floats, twelve bytes starting just after the
                // marker.
                this.X = BitConverter.ToSingle(data, offset);
                this.Y = BitConverter.ToSingle(data, offset + 4);
                this.Z = BitConverter.ToSingle(data, offset + 8);
            }
        }

        /// <summary>
        /// Validates the location.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>
        ///   <c>true</c> if validated; otherwise, <c>false</c>.
        /// </returns>
        private bool validateLocation(int index)
        {
            // The length check ensures bytes index+1 through index+12 exist, so a marker at 12
            // needs at least 25 bytes.
            return data.Length > index + 12 && data[index] == 0x02;
        }

        /// <summary>
        /// Return offset as a 16-bit unsigned integer formed by two bytes
        /// beginning at data[offset]
        /// </summary>
        /// <param name="offset"></param>
        protected ushort toUInt16(int offset)
        {
            // Falls back to 0xFFFF when fewer than two bytes remain at offset.
            return offset + 1 < data.Length ? BitConverter.ToUInt16(data, offset) : (ushort) 0xFFFF;
        }

        /// <summary>
        /// Return offset as a 32-bit unsigned integer formed by four bytes
        /// beginning at data[offset]
        /// </summary>
        /// <param name="offset"></param>
        protected uint toUint32(int offset)
        {
            // No fallback here: BitConverter throws when fewer than four bytes remain.
            return BitConverter.ToUInt32(data, offset);
        }

        #endregion
        // debug output
        public override string ToString()
        {
            // Semicolon-separated line, with the type name left-aligned and padded to 37
            // characters.
            string msg = $"{timeStamp:hh\\:mm\\:ss}; {playerId}; {type,-37}";
            switch (type)
            {
                case CommandType.CMD_BuildSquad:
                case CommandType.CMD_Upgrade:
                case CommandType.SCMD_Upgrade:
                case CommandType.SCMD_Ability:
                case CommandType.PCMD_ConstructStructure:
                case CommandType.PCMD_Ability:
                case CommandType.PCMD_SetCommander:
                    msg += $" ;'({id:x});{text}";
                    break;
                default:
                    msg += ";;";
                    break;
            }

            // Every byte as hex with a ;' prefix, so bytes 0A 1B print as ;'0A ;'1B.
            msg += $";'{BitConverter.ToString(data).Replace("-", " ;'")}";
            return msg;
        }
    }
}
