/*
 * An exception that carries a numeric code, -1 when none is given.
 */
using System;

namespace PostHelper.Services.LJ_Pics
{
    public class LJException : Exception
    {
        public int code;
        public LJException(string msg, int code = -1) : base(msg){ this.code = code; }
    }
}
