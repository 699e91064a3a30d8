/*
 * Holds an access policy name, a start and end time, and a handle.
 */
using System;

namespace PelraRio
{
    public class TechNewPolicy
    {
        public string AccessPolicy { get; set; }

        public DateTime AccessFrom { get; set; }

        public DateTime AccessTo { get; set; }

        public string Handle { get; set; }
    }
}
