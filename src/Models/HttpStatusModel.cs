/*
 * Base response shape carrying a success flag, a message and a numeric status.
 */
using System;
using System.Web;

namespace BrateVex.Models
{
    public class HttpStatusModel
    {
        public bool Success;
        public String Message { get; set; }
        public int Status { get; set; }

    }
}
