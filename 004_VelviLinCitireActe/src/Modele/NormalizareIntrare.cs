namespace VelviLin.CitireActe.Modele;

/// <summary>Translația și scara intensităților: valoarea normalizată a unui pixel
/// este intensitate × <see cref="Scala"/> + <see cref="Deplasare"/>. Forma
/// Torchvision ((i/255 − media)/std) este exact o asemenea translație;
/// normalizarea YOLO (i/255) este scala 1/255, deplasare 0.</summary>
/// <param name="Scala">Factorul multiplicativ al normalizării.</param>
/// <param name="Deplasare">Deplasarea adunată după scalare.</param>
public sealed record NormalizareIntrare(double Scala, double Deplasare);
