/*
 * Two layer deletion modes; the default, zero value is CuEntitati.
 */
namespace VelviLin.Core.DxfEditor.Commands;

public enum ModStergereLayer { CuEntitati, MutaPeLayer0 }
