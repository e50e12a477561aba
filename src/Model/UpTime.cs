/*
 * Record of an Hour with its HourDownTime integer.
 */
using System;

namespace FennoTor.Halcon.Model
{
    public class UpTime
    {
        public int Id { get; set; }
        public DateTime Hour { get; set; }
        public int HourDownTime { get; set; }
    }
}
