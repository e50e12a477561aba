/*
 * Compact result record of one piece: ids, quality, algorithm and defect names, NameCn and a
 * DateTime; it has no logic.
 */
using HalconDotNet;
using System;

namespace FennoTor.Halcon.Model
{
    public class CcsCell
    {
        public int Id { get; set; }
        public int CellId { get; set; }
        public int Quality { get; set; }
        public string AlgorithmNameEn { get; set; }
        public string DefectNameEn { get; set; }
        public string NameCn { get; set; }
        public DateTime DateTime { get; set; }
    }

}
