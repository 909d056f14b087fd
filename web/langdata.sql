CREATE TABLE resstrings (Language1 TEXT, Language2 TEXT);
