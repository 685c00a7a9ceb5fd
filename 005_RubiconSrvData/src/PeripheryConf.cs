/*
 * Keeps a periphery configuration as a four-byte block held by the ConfigObject base, and exposes
 * each setting as a property over its part of that block. Byte 0 packs the hold and break
 * indication flags and the periphery mode, bytes 1 and 2 hold the open and hold times, and byte 3
 * holds the reader interface.
 */
using static RubiconSrv.Data.KD2.KD2_AP;

namespace RubiconSrv.Data
{
    public class PeripheryConf : ConfigObject
    {
        /// <summary>
        /// Must cover the highest index the properties touch, Data[3], so every getter and setter
        /// stays inside the block.
        /// </summary>
        public const int DATALENGTH = 4;

        public PeripheryConf()
            : base()
        { }

        public PeripheryConf(byte[] data)
            : base(data)
        { }

        protected override int DataLength
        {
            get
            {
                return DATALENGTH;
            }
        }

        protected override void SetDefaultProperties()
        {
            base.SetDefaultProperties();
            // Runs after the base defaults, so these values win; ReaderInterface is not set here
            // and keeps whatever the base left in byte 3.
            this.Hold_Ind = true;
            this.Break_Ind = true;
            this.PeripheryMode = Mode.Mode1;
            this.OpenTime = 5;
            this.HoldTime = 30;
        }


        /// <summary>
        /// Mode4 is 0x07 rather than 0x03, and each alias shares the number of one of Mode1 to
        /// Mode4, so a stored byte cast back compares equal under either name.
        /// </summary>
        public enum Mode : byte
        {
            Mode1 = 0x00,
            Mode2 = 0x01,
            Mode3 = 0x02,
            Mode4 = 0x07,
            Mode0 = Mode1,
            Standard = Mode1,
            Secure1 = Mode2,
            Secure2 = Mode3,
            SkdKey = Mode4
        }

        /// <summary>
        /// Configure mode of periphery
        /// </summary>
        public Mode PeripheryMode
        {
            get
            {
                // GetBits is called with 2 and 3; the largest mode, 0x07, needs three bits, and
                // bits 0 and 1 belong to the indication flags.
                return (Mode)GetBits(this.Data[0], 2, 3);
            }
            set
            {
                // SetBits returns the updated byte, which must be stored back into Data[0] or the
                // change is lost.
                this.Data[0] = SetBits(this.Data[0], 2, (byte)value, 3);
            }
        }

        /// <summary>
        /// Hold indication (hold = slow blinking) 
        /// </summary>
        public bool Hold_Ind
        {
            get
            {
                return GetBit(this.Data[0], 0);
            }
            set
            {
                this.Data[0] = SetBit(this.Data[0], 0, value);
            }
        }


        /// <summary>
        /// Break indication (break = fast blinking)
        /// </summary>
        public bool Break_Ind
        {
            get
            {
                return GetBit(this.Data[0], 1);
            }
            set
            {
                this.Data[0] = SetBit(this.Data[0], 1, value);
            }
        }


        /// <summary>
        /// Opening time to open an exit (see wiegand manual)
        /// </summary>
        public byte OpenTime
        {
            get
            {
                return this.Data[1];
            }
            set
            {
                this.Data[1] = value;
            }
        }



        /// <summary>
        /// Holding time in open state of an exit (see wiegand manual)
        /// </summary>
        public byte HoldTime
        {
            get
            {
                return this.Data[2];
            }
            set
            {
                this.Data[2] = value;
            }
        }

        /// <summary>
        /// Interface of reader wiegand or one-wire?
        /// </summary>
        public READERINTERFACE ReaderInterface
        {
            get
            {
                return (READERINTERFACE)this.Data[3];
            }
            set
            {
                this.Data[3] = (byte)value;
            }
        }

    }
}
