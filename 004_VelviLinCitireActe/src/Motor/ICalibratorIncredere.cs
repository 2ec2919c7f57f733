using VelviLin.CitireActe.ModA.Extragere;

namespace VelviLin.CitireActe.Motor;

/// <summary>Calibrarea încrederii pe câmp și pragul de acceptare al fiecărui câmp.</summary>
public interface ICalibratorIncredere
{
    string Versiune { get; }
    double Calibreaza(string camp, CampCitit citit);
    double? Prag(string camp);
}
