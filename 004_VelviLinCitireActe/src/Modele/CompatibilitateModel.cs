namespace VelviLin.CitireActe.Modele;

// Compatibilitatea unui pachet cu motorul (design §2 b): versiunea minimă a
// modulului și cea mai recentă versiune de schemă înțeleasă în config.yaml
// (§5) — un pachet mai nou e refuzat cu „actualizați modulul" înainte de a fi
// activat.
public sealed record CompatibilitateModel(
    string ModulMin,
    int SchemaConfig);
