using System.Collections.Generic;

namespace RubiconSrv.Data
{
    public class RS485Lines : ConfigObject
    {
        public List<RS485Line> Lines;

        public RS485Lines(int nlines)
        {
            SetDefaultProperties();
            Lines = new List<RS485Line>();
            // Lines are numbered from 1, so each one gets a nonzero file ID. An nlines of 0 or
            // less gives an empty list.
            for (int i = 0; i < nlines; i++)
            {
                Lines.Add(new RS485Line(i + 1));
            }
        }

        public RS485Lines(List<RS485Line> Lines)
        {
            SetDefaultProperties();
            this.Lines = Lines;
        }
    }
}
