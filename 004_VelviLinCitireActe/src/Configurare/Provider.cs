namespace VelviLin.CitireActe.Configurare;

/// <summary>Providerul de execuție ONNX Runtime cerut de un profil.</summary>
public enum Provider { Cpu, DirectMl, Cuda, OpenVino }

/// <summary>Nivelul augmentării la testare al unui profil.</summary>
public enum NivelTta { Fara, Redus, Complet }
