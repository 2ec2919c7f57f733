namespace VelviLin.Core.DxfEditor
{
    /// <summary>Modul în care e deschis un desen: editabil sau doar de citit.</summary>
    public enum EditorMode { Editor, Viewer }

    /// <summary>Unealta activă pe canvas.</summary>
    public enum EditorToolType { None, Select, Edit, DrawPolyline, DrawLine, DrawText, Measure, TarlaBalancer, Line, Polyline }

    /// <summary>Felul punctului de snap găsit.</summary>
    public enum SnapType { Endpoint, Midpoint, Intersection, Extended, Nearest }

    /// <summary>Felul unei entități de pe canvas.</summary>
    public enum EditorEntityKind { Entity, Measurement, Text }
}
