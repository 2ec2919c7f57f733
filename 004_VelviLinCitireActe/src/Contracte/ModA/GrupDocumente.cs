/*
 * Groups document identifiers under one reason, with an optional confidence value.
 */
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace VelviLin.CitireActe.Contracte.ModA;

public sealed record GrupDocumente(
    IReadOnlyList<string> Documente,
    MotivGrup Motiv,
    double? Incredere = null);
