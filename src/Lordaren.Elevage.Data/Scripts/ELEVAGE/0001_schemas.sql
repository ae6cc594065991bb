-- ELEVAGE : les schémas des tables rechargées depuis OCTAGRI et des tiers.
CREATE SCHEMA octagri;
CREATE SCHEMA dbo;
