-- EDE : les schémas des tables BELTEREX et des statistiques.
CREATE SCHEMA belterex;
CREATE SCHEMA stats;
