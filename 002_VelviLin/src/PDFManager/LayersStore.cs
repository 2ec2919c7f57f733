/*
 * Three enumerations: layer kinds, a layer placement constraint, and two font choices.
 */
namespace PDFManager;

public enum PlansaLayerKind { Poly, Text, Raw }
public enum PlansaLayerConstraint { All, InsideParcels }
public enum PlansaFont { Times, Arial }
