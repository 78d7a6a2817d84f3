/*
 * Plain data record: an integer Id and two short numbers, Major and Minor.
 */
using System.ComponentModel.DataAnnotations;

namespace SOLVOVIO.Model
{
    public class Version
    {
        public int Id { get; set; }
        public short Major { get; set; }
        public short Minor { get; set; }
    }
}
