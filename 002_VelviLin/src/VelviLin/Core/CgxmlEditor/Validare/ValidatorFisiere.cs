/*
 * Declares two data holders: an immutable record pairing a name and XML rules with a flag, and a
 * mutable validation result.
 */
using System;
using System.Collections.Generic;

namespace VelviLin.Core.CgxmlEditor.Validare
{
    public sealed record SetValidare(string Nume,
        System.Xml.Linq.XDocument Reguli,
        bool AlSectorului);
    public sealed class RezultatValidare
    {
        /// <summary>
        /// The property cannot be reassigned, but the list itself starts empty and callers add
        /// problems to it.
        /// </summary>
        public List<Problema> Probleme { get; } = [];
        public TimeSpan Durata { get; set; }
    }
}
