-- INTER_SERVICES : les schémas des tables OCTAGRI (octave) et des tiers.
CREATE SCHEMA octave;
CREATE SCHEMA dbo;
